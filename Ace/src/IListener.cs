namespace Ace
{
    /// <summary>
    /// Marker of every listener a notifier accepts (connection state, exception and event listeners).
    /// </summary>
    public interface IListener
    {
    }
}
