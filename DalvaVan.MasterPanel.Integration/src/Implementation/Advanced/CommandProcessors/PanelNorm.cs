/*
 * No member is 0, so default(PanelNorm) has no name.
 */
namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors
{
    public enum PanelNorm
    {
        EN50131 = 1,
        INCERT = 2
    }
}
