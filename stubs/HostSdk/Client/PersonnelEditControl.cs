// Stand-in for the host's personnel edit form (not the real SDK): a few of its text boxes
// (textBox<Field>), date pickers (dateTimePicker<Field>), the portraits grid (dgvPortraits) and a
// panel where the host puts the custom controls of client components.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SoftwareHouse.CrossFire.Client.Core;
using SoftwareHouse.CrossFire.Client.CustomControlClientFramework;
using SoftwareHouse.NextGen.Client.ClientComponents.CustomControl;

namespace SoftwareHouse.NextGen.Client.ClientComponents.Personnel
{
    public class PersonnelEditControl : UserControl
    {
        public static readonly string[] TextFields = { "FirstName", "MiddleName", "LastName", "Text1", "Text2", "Text3", "Text4", "Text5" };
        public static readonly string[] DateFields = { "Date1", "Date2" };

        private readonly Panel panelCustomControls = new Panel { Name = "panelCustomControls", Dock = DockStyle.Top, Height = 40 };

        public PersonnelEditControl(SoftwareHouse.NextGen.Common.SecurityObjects.Personnel personnel)
        {
            Personnel = personnel;
            Name = "PersonnelEditControl";
            Size = new Size(480, 520);
            var fields = new TableLayoutPanel { Name = "tableFields", Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true };
            foreach (var field in TextFields)
            {
                fields.Controls.Add(new Label { Text = field, AutoSize = true });
                fields.Controls.Add(new TextBox { Name = "textBox" + field, Width = 300 });
            }
            foreach (var field in DateFields)
            {
                fields.Controls.Add(new Label { Text = field, AutoSize = true });
                fields.Controls.Add(new DateTimePicker { Name = "dateTimePicker" + field, Width = 300 });
            }
            var dgvPortraits = new DataGridView { Name = "dgvPortraits", Dock = DockStyle.Fill, AllowUserToAddRows = false };
            dgvPortraits.Columns.Add("colName", "Name");
            dgvPortraits.Columns.Add("colImageType", "Type");
            dgvPortraits.Columns.Add("colCaptureDate", "Captured");
            dgvPortraits.Columns.Add(new DataGridViewCheckBoxColumn { Name = "colPrimary", HeaderText = "Primary" });
            Controls.Add(dgvPortraits);
            Controls.Add(fields);
            Controls.Add(panelCustomControls);
        }

        /// <summary>The personnel record the form edits.</summary>
        public SoftwareHouse.NextGen.Common.SecurityObjects.Personnel Personnel { get; }

        /// <summary>
        /// What the host does with a client component: takes the control of its edit-UI property, gives it
        /// the edited object, puts it in the form and tells it so.
        /// </summary>
        public CustomControlBase AddCustomControl(CustomControlBaseClientComponent component)
        {
            var editUi = component.GetType().GetProperties().First(p => p.IsDefined(typeof(ClientComponentEditUIAttribute), true));
            var control = (CustomControlBase)editUi.GetValue(component, null);
            control.DataObject = Personnel;
            panelCustomControls.Controls.Add(control);
            control.Initialized();
            return control;
        }
    }
}

namespace SoftwareHouse.NextGen.Client.ClientComponents.Properties
{
    /// <summary>The host client's strings that plug-in controls show.</summary>
    public static class Resources
    {
        public static string Portrait { get { return "Portrait"; } }
        public static string ImageTooBig { get { return "The image is larger than the host allows."; } }
        public static string Warning { get { return "Warning"; } }
    }
}
