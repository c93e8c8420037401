/*
 * Serializable data class paired with the eID personnel control; it holds one string and reports
 * every state as valid.
 */
using System;
using SoftwareHouse.CrossFire.Client.Core;
using SoftwareHouse.NextGen.Client.ClientComponents.CustomControl;
using SoftwareHouse.CrossFire.Common.CustomControlDataFramework;

namespace DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Client
{
    [Serializable]
    public class EclEidPersonnelControlBaseData : CustomControlBaseData
    {
        private string value;
        public virtual string Value
        {
            // A null value reads back as an empty string.
            get { return value ?? ""; }
            set { this.value = value; }
        }

        public EclEidPersonnelControlBaseData()
        {
        }


        public override bool Validate()
        {
            return true;
        }
    }
}
