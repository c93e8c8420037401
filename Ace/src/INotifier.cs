/*
 * A registration point for listeners of any IListener kind.
 */
namespace Ace
{
    public interface INotifier
    {
        void AddListener(IListener listener);
        void RemoveListener(IListener listener);
    }
}
