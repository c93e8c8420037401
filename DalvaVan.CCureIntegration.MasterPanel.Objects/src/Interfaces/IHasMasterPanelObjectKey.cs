/*
 * Exposes one read-only ObjectKey; the area, DGP, output, RAS and zone interfaces inherit it.
 */
using SoftwareHouse.CrossFire.Common.Core;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Interfaces
{
  public interface IHasMasterPanelObjectKey
  {
    ObjectKey MasterPanelObjectKey { get; }
  }
}
