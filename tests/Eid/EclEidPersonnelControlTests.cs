/*
 * Drives the eID custom control inside a shown PersonnelEditControl, with the card read from a
 * temporary folder that EidForm fills. EidForm writes the card's identity lines and photo, and
 * points the environment variable named by EidCardReader.FolderSetting at that folder. It then
 * adds the control through AddCustomControl and shows the form. Tests press the control's buttons
 * and read fields back by control name. They check which identity fields go to which boxes, how
 * photo clicks add named portraits to the person, how a name the host already stored is avoided,
 * and that an empty reader changes nothing after one warning per click.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CardReader;
using DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Client;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.NextGen.Client.ClientComponents.Personnel;
using SoftwareHouse.NextGen.Common.SecurityObjectDefinitions;
using SoftwareHouse.NextGen.Common.SecurityObjects;
using Xunit;

namespace MasterPanel.Tests.Eid
{
    /// <summary>The eID control in the host stand-in's personnel form, with a card (or none) in the reader stand-in.</summary>
    public sealed class EidForm : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each form's card folder apart from other forms and from
        /// earlier runs.
        /// </summary>
        private readonly string _cardFolder = Path.Combine(Path.GetTempPath(), "eid-card-" + Guid.NewGuid().ToString("N"));
        private readonly Form _form = new Form();

        public EidForm(bool cardInReader, Personnel personnel = null)
        {
            Directory.CreateDirectory(_cardFolder);
            if (cardInReader)
            {
                // Identity is stored as key=value lines, and the dates come in two formats: a
                // month-name date of birth and dotted day.month.year validity dates.
                File.WriteAllLines(Path.Combine(_cardFolder, "identity.txt"), new[]
                {
                    "FirstNames=Anna Maria", "LastName=Peeters", "CardNumber=592123456789", "NationalNumber=85071512345",
                    "Nationality=Belg", "DateOfBirth=15 JUL 1985", "Gender=V", "ValidityBeginDate=14.03.2022", "ValidityEndDate=14.03.2032"
                });
                // A blank 40 by 50 bitmap saved as JPEG; the photo test checks that this size
                // survives.
                using (var photo = new Bitmap(40, 50))
                {
                    photo.Save(Path.Combine(_cardFolder, "photo.jpg"), ImageFormat.Jpeg);
                }
            }
            // Environment variables are process-wide, so the EidForm created last decides which
            // folder is set.
            Environment.SetEnvironmentVariable(EidCardReader.FolderSetting, _cardFolder);
            Personnel = personnel ?? new Personnel();
            EditControl = new PersonnelEditControl(Personnel) { Dock = DockStyle.Fill };
            Control = EditControl.AddCustomControl(new EclEidPersonnelControlClientComponent());
            _form.Controls.Add(EditControl);
            _form.Show();
        }

        public Personnel Personnel { get; }
        public PersonnelEditControl EditControl { get; }
        public Control Control { get; }

        /// <summary>
        /// Searches only the custom control's direct children; Single throws when no button, or
        /// more than one, has that text.
        /// </summary>
        public void Click(string buttonText) => Control.Controls.OfType<Button>().Single(b => b.Text == buttonText).PerformClick();

        /// <summary>
        /// Searches the whole edit control tree by name; Single throws when the name matches no
        /// control or several, and the cast throws if the control is of another type.
        /// </summary>
        public T Field<T>(string name) where T : Control => (T)EditControl.Controls.Find(name, true).Single();

        public DataGridView Portraits => Field<DataGridView>("dgvPortraits");

        public void Dispose()
        {
            _form.Dispose();
            // The folder is deleted recursively after the form is disposed, and the card files go
            // with it.
            Directory.Delete(_cardFolder, true);
        }
    }

    public class EclEidPersonnelControlTests
    {
        [Fact]
        public void EidData_FillsTheMappedFieldsAndLeavesTheOthers()
        {
            using (var form = new EidForm(cardInReader: true))
            {
                // Set before the read so the test can tell an untouched field from one that was
                // cleared or overwritten.
                form.Field<TextBox>("textBoxMiddleName").Text = "kept";
                var date2 = new DateTime(2001, 2, 3);
                form.Field<DateTimePicker>("dateTimePickerDate2").Value = date2;

                form.Click("eID Data");

                Assert.Equal("Anna Maria", form.Field<TextBox>("textBoxFirstName").Text);
                Assert.Equal("Peeters", form.Field<TextBox>("textBoxLastName").Text);
                Assert.Equal("592123456789", form.Field<TextBox>("textBoxText1").Text);
                Assert.Equal("85071512345", form.Field<TextBox>("textBoxText2").Text);
                Assert.Equal("Belg", form.Field<TextBox>("textBoxText3").Text);
                // The date of birth is copied as raw text, unlike the validity dates, which are
                // parsed: "14.03.2022" becomes 14 March 2022, shown in the current culture's short
                // date format.
                Assert.Equal("15 JUL 1985", form.Field<TextBox>("textBoxText4").Text);
                // validity begin goes to a text box, validity end to a date picker (App.config)
                Assert.Equal(new DateTime(2022, 3, 14).ToShortDateString(), form.Field<TextBox>("textBoxText5").Text);
                Assert.Equal(new DateTime(2032, 3, 14), form.Field<DateTimePicker>("dateTimePickerDate1").Value);
                Assert.Equal("kept", form.Field<TextBox>("textBoxMiddleName").Text);
                Assert.Equal(date2, form.Field<DateTimePicker>("dateTimePickerDate2").Value);
            }
        }

        [Fact]
        public void EidPhoto_AddsAPortraitWithAUniqueNameEachClick()
        {
            using (var form = new EidForm(cardInReader: true))
            {
                form.Click("eID Photo");
                form.Click("eID Photo");

                var rows = form.Portraits.Rows.Cast<DataGridViewRow>().ToList();
                // The first number in the name is the person's ObjectID, 0 for this new Personnel,
                // and the second counts clicks from 0, so two clicks give "Portrait (0-0)" and
                // then "Portrait (0-1)".
                Assert.Equal(new object[] { "Portrait (0-0)", "Portrait (0-1)" }, rows.Select(r => r.Cells[0].Value));
                // Cell 3 is true only on the first portrait added.
                Assert.Equal(new object[] { true, false }, rows.Select(r => r.Cells[3].Value));
                // Each row's Tag holds its Images object, and these must be the same objects, in
                // the same order, as the person's Container.
                var portraits = rows.Select(r => (Images)r.Tag).ToList();
                Assert.Equal(portraits, form.Personnel.Container.Cast<Images>());
                foreach (var portrait in portraits)
                {
                    Assert.Equal(ImageType.Portrait, portrait.ImageType);
                    // FF D8 opens every JPEG, so the stored bytes are the card photo in JPEG form,
                    // and the decoded size shows it was not scaled.
                    Assert.Equal(new byte[] { 0xFF, 0xD8 }, portrait.Image.Take(2));
                    using (var image = Image.FromStream(new MemoryStream(portrait.Image)))
                    {
                        Assert.Equal(new Size(40, 50), image.Size);
                    }
                    // The capture date is the time of the click, checked from one minute back to
                    // one second ahead of now.
                    Assert.InRange(portrait.ImageCaptureDate, DateTime.Now.AddMinutes(-1), DateTime.Now.AddSeconds(1));
                }
            }
        }

        [Fact]
        public void EidPhoto_OfAStoredPerson_AvoidsAPortraitNameTheHostHasStored()
        {
            var person = new Personnel();
            // Persisting gives the person a real ObjectID, and the stored image then takes the
            // first name a click would produce, such as "Portrait (5-0)" for ObjectID 5.
            ClientServerConnection.Instance.PersistObject(person, null);
            var stored = new Images { Name = string.Format("Portrait ({0}-0)", person.ObjectID) };
            ClientServerConnection.Instance.PersistObject(stored, null);

            using (var form = new EidForm(cardInReader: true, personnel: person))
            {
                form.Click("eID Photo");

                // "-1" is appended to the taken name, so with ObjectID 5 the new portrait is
                // "Portrait (5-0)-1" instead of a second "Portrait (5-0)".
                Assert.Equal(stored.Name + "-1", form.Portraits.Rows[0].Cells[0].Value);
            }
        }

        [Fact]
        public void NoCardInTheReader_LeavesTheFormAsItWas()
        {
            using (var form = new EidForm(cardInReader: false))
            {
                form.Field<TextBox>("textBoxFirstName").Text = "before";
                int warnings = 0;
                // Timer here is the Windows Forms one, whose Tick runs on the UI thread; the modal
                // box's message loop keeps dispatching it while PerformClick is blocked inside the
                // box.
                using (var dismiss = new Timer { Interval = 200 })
                {
                    // Each failed read warns the user in a modal box; close it as the user would.
                    dismiss.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(open => open.Modal).ToList().ForEach(open => { warnings++; open.Close(); });
                    dismiss.Start();
                    form.Click("eID Data");
                    form.Click("eID Photo");
                }

                // Expects one warning per click; any other count means a click warned twice or not
                // at all.
                Assert.Equal(2, warnings);
                Assert.Equal("before", form.Field<TextBox>("textBoxFirstName").Text);
                Assert.Empty(form.Field<TextBox>("textBoxLastName").Text);
                Assert.Equal(0, form.Portraits.Rows.Count);
                Assert.Empty(form.Personnel.Container);
            }
        }
    }
}
