// Example of the host's part (not the host): opens the host stand-in's personnel form for a new
// person with the eID control in it, as the host puts a client component's control in its form.
// The card in the reader stand-in is the folder EID_CARD_FOLDER names, else "card" beside this program.
using System;
using System.Windows.Forms;
using DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Client;
using SoftwareHouse.NextGen.Client.ClientComponents.Personnel;
using SoftwareHouse.NextGen.Common.SecurityObjects;

namespace EidHostExample
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            var editControl = new PersonnelEditControl(new Personnel()) { Dock = DockStyle.Fill };
            editControl.AddCustomControl(new EclEidPersonnelControlClientComponent());
            var form = new Form { Text = "Personnel (new)", ClientSize = editControl.Size };
            form.Controls.Add(editControl);
            Application.Run(form);
        }
    }
}
