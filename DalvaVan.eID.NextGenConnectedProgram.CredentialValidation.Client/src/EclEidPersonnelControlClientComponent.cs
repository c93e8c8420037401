/*
 * Registers the eID personnel control as a client component and supplies the control used as its
 * editing UI.
 */
using SoftwareHouse.NextGen.Client.ClientComponents;
using SoftwareHouse.NextGen.Client.ClientComponents.CustomControl;
using SoftwareHouse.CrossFire.Client.CustomControlClientFramework;
using SoftwareHouse.CrossFire.Client.Core;

namespace DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Client
{
    [ClientComponent("EclEidPersonnelControlClientComponent", "EclEidPersonnelControlClientComponent")]
    public sealed class EclEidPersonnelControlClientComponent : CustomControlBaseClientComponent
    {
        public EclEidPersonnelControlClientComponent()
        {
        }

        /// <summary>
        /// Each read builds a new EclEidPersonnelControl, so every caller gets its own control
        /// instead of a shared one.
        /// </summary>
        [ClientComponentEditUI]
        public EclEidPersonnelControl ClientComponentEditUI
        {
            get
            {
                return new EclEidPersonnelControl();
            }
        }
    }
}
