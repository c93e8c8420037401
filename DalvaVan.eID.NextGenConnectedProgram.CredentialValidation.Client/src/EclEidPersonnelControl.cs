/*
 * Adds two buttons to the personnel editing form that copy eID data, read through
 * EidChipController, into the enclosing PersonnelEditControl. Initialized loads the
 * field-to-element-name mapping from config and, once a DataObject is attached, creates the
 * controller and finds the edit form by walking the parent chain. "eID Data" turns each configured
 * name X into a control named textBoxX, or dateTimePickerX for some validity dates, found by
 * recursive search. "eID Photo" adds a portrait image object with a name no stored image uses,
 * shows it in the dgvPortraits grid and stores the photo as JPEG. Errors on both paths end in a
 * warning box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SoftwareHouse.CrossFire.Client.CustomControlClientFramework;
using SoftwareHouse.CrossFire.Client.Core;
using System.Drawing.Imaging;
using SoftwareHouse.NextGen.Common.SecurityObjects;
using SoftwareHouse.NextGen.Client.ClientComponents.Properties;
using System.IO;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.NextGen.Common.SecurityObjectDefinitions;
using SoftwareHouse.NextGen.Client.ClientComponents.Personnel;
using DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Client.interfaces;
using DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Client.configuration;
using DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Objects.model;
using DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Objects.utils;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Objects.controller;

namespace DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Client
{
    [CustomControl(typeof(EclEidPersonnelControlBaseData))]
    public class EclEidPersonnelControl : CustomControlBase
    {
        /// <summary>
        /// Passed as the options of the FindCollection call in the portrait-name search in
        /// ReadEidPhoto.
        /// </summary>
        private const CollectionOptions ImageSearchOptions = (CollectionOptions)1056;

        /// <summary>
        /// The edit form whose child controls receive the eID values; ReadEidData does nothing
        /// while this is null.
        /// </summary>
        PersonnelEditControl _editControl;
        /// <summary>
        /// Reloaded from the config file on every Initialized call.
        /// </summary>
        IImportFileElementNames _elementNames;
        /// <summary>
        /// Created on the first Initialized call that has a DataObject; its being non-null also
        /// stops the edit-form lookup from running again.
        /// </summary>
        EidChipController _eidChipController;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnReadData;
        private System.Windows.Forms.Button btnEidPhoto;

        public EclEidPersonnelControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If the edit form is not in the parent chain at the first call with a DataObject,
        /// _editControl stays null for good, because the controller already exists on later calls.
        /// </summary>
        public override void Initialized()
        {
            _elementNames = new CCureImportFileElementNamesFromAppConfig();
            if (DataObject != null)
            {
                if (_eidChipController == null)
                {
                    _eidChipController = new EidChipController();
                    _editControl = GetPersonnelEditControl();
                }
            }
        }

        public override CustomControlType CustomControlType
        {
            get
            {
                return CustomControlType.Form;
            }
        }

        #region Event handlers

        private void btnReadData_Click(object sender, EventArgs e)
        {
            // ReadEidData catches its own exceptions, so the cursor reset below still runs after a
            // failed read.
            this.Cursor = Cursors.WaitCursor;
            ReadEidData();
            this.Cursor = Cursors.Default;
        }

        private void btnEidPhoto_Click(object sender, EventArgs e)
        {
            // ReadEidPhoto catches its own exceptions, so the cursor is restored after a failure
            // too.
            this.Cursor = Cursors.WaitCursor;
            ReadEidPhoto();
            this.Cursor = this.DefaultCursor;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Any exception, including a malformed validity date, becomes a warning; fields set before
        /// the failure keep their new values.
        /// </summary>
        private void ReadEidData()
        {
            try
            {
                if (_editControl == null) return;
                var personData = _eidChipController.GetPersonDataFromFile();
                PopulateFormWithPersonData(personData);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Each field with a non-empty configured name sets the Text of the control named "textBox"
        /// plus that name, e.g. FirstNames = "FirstName" targets textBoxFirstName; controls that
        /// are not found are skipped. The validity dates go last because they need parsing, and a
        /// failure there stops the method.
        /// </summary>
        private void PopulateFormWithPersonData(PersonData personData)
        {
            if (!String.IsNullOrEmpty(_elementNames.FirstNames))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.FirstNames), personData.FirstNames);
            }
            if (!String.IsNullOrEmpty(_elementNames.LastName))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.LastName), personData.LastName);
            }
            if (!String.IsNullOrEmpty(_elementNames.CardNumber))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.CardNumber), personData.CardNumber);
            }
            if (!String.IsNullOrEmpty(_elementNames.IssuingCity))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.IssuingCity), personData.IssuingCity);
            }
            if (!String.IsNullOrEmpty(_elementNames.NationalNumber))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.NationalNumber), personData.NationalNumber);
            }
            if (!String.IsNullOrEmpty(_elementNames.Nationality))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.Nationality), personData.Nationality);
            }
            if (!String.IsNullOrEmpty(_elementNames.LocationOfBirth))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.LocationOfBirth), personData.LocationOfBirth);
            }
            if (!String.IsNullOrEmpty(_elementNames.DateOfBirth))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.DateOfBirth), personData.DateOfBirth);
            }
            if (!String.IsNullOrEmpty(_elementNames.Gender))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.Gender), personData.Gender);
            }
            if (!String.IsNullOrEmpty(_elementNames.Name))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.Name), personData.Name);
            }
            if (!String.IsNullOrEmpty(_elementNames.FirstLetterOfThirdGivenName))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.FirstLetterOfThirdGivenName), personData.FirstLetterOfThirdGivenName);
            }
            if (!String.IsNullOrEmpty(_elementNames.NobleCondition))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.NobleCondition), personData.NobleCondition);
            }
            if (!String.IsNullOrEmpty(_elementNames.DocumentType))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.DocumentType), personData.DocumentType);
            }
            if (!String.IsNullOrEmpty(_elementNames.SpecialStatus))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.SpecialStatus), personData.SpecialStatus);
            }
            if (!String.IsNullOrEmpty(_elementNames.Duplicate))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.Duplicate), personData.Duplicate);
            }
            if (!String.IsNullOrEmpty(_elementNames.SpecialOrganization))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.SpecialOrganization), personData.SpecialOrganization);
            }
            if (!String.IsNullOrEmpty(_elementNames.DateAndCountryOfProtection))
            {
                SetControlText(_editControl.Controls, String.Format("textBox{0}", _elementNames.DateAndCountryOfProtection), personData.DateAndCountryOfProtection);
            }
            SetValidityData(_elementNames.ValidityBeginDate, personData.ValidityBeginDate);
            SetValidityData(_elementNames.ValidityEndDate, personData.ValidityEndDate);
        }

        /// <summary>
        /// A tag starting with "date" in any case, such as "DateValidFrom", selects
        /// dateTimePickerDateValidFrom and sets its Value; any other tag selects a text box that
        /// gets short-date text. An empty tag skips the field.
        /// </summary>
        private void SetValidityData(string dateTag, string dateValue)
        {
            if (!String.IsNullOrEmpty(dateTag))
            {
                if (dateTag.ToLower().StartsWith("date"))
                {
                    var dp = (DateTimePicker)FindControlByName(_editControl.Controls, String.Format("dateTimePicker{0}", dateTag));
                    if (dp != null)
                    {
                        // The value must be day.month.year, e.g. "05.03.2027" gives 5 March 2027;
                        // any other format makes ParseExact throw, which ReadEidData reports.
                        dp.Value = DateTime.ParseExact(dateValue, "dd.MM.yyyy",
                                    System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    SetControlText(_editControl.Controls, String.Format("textBox{0}", dateTag), GetFormattedValidityDate(dateValue));
                }
            }
        }

        /// <summary>
        /// Reprints a dd.MM.yyyy value in the current culture's short date pattern, e.g.
        /// "05.03.2027" becomes "3/5/2027" under en-US.
        /// </summary>
        private string GetFormattedValidityDate(string personDataValidityBeginDate)
        {
            var result = DateTime.ParseExact(personDataValidityBeginDate, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            return result.Date.ToShortDateString();
        }

        /// <summary>
        /// Creates an Images object through the person, names it, fills a new grid row and attaches
        /// the JPEG bytes and a capture date. Nothing is added when the dgvPortraits grid is not
        /// found.
        /// </summary>
        private void ReadEidPhoto()
        {
            try
            {
                var image = _eidChipController.GetPhotoFile();
                var newMemoryStream = new MemoryStream(image);
                // Decoding happens before any row is added, so unreadable photo bytes only produce
                // the warning.
                var newBitMap = new Bitmap(newMemoryStream);
                var imageType = new Images { ImageType = ImageType.Portrait };
                var dgvPortraits = (DataGridView)FindControlByName(_editControl.Controls, "dgvPortraits");
                if (dgvPortraits != null)
                {
                    var person = (Personnel)DataObject;
                    int numberInName = GetNumberInPortraitName();
                    var newPortrait = (Images)((Personnel)DataObject).NewImage();
                    newPortrait.Primary = false;
                    newPortrait.ParentClassType = typeof(SoftwareHouse.NextGen.Common.SecurityObjects.Personnel);
                    newPortrait.ImageType = ImageType.Portrait;
                    // Rows.Add returns the new row's index; 0 means the grid had no rows, which
                    // later makes this portrait primary.
                    var newRowIndex = dgvPortraits.Rows.Add();
                    var id = ((Personnel)DataObject).ObjectID.ToString();
                    // For a person still in the New state the id part of the name is "0" instead
                    // of its ObjectID.
                    if (person.State == ObjectState.New)
                    {
                        id = "0";
                    }
                    var name = string.Format(Personnel.ImageFormatPortaitDefault, Resources.Portrait, id, numberInName);
                    var baseName = name;

                    // The loop leaves only through break: when no stored image has the candidate
                    // name, or when the query throws, in which case the current candidate is kept
                    // without a check.
                    bool keepTrying = false;
                    var nameSearchCriteria = "Name = ?";
                    // Candidates run base, base-1, base-2 and so on: if base and base-1 are taken,
                    // the third query checks base-2.
                    var counter = 1;
                    while (!keepTrying)
                    {
                        var paramValue = new object[] { name };
                        IDataServiceCollection images;
                        try
                        {
                            // A null result or an empty collection means no stored image has this
                            // name.
                            images = ClientServerConnection.Instance.FindCollection(typeof(Images), nameSearchCriteria, paramValue, (string[])null, ImageSearchOptions) as IDataServiceCollection;
                            if (images == null || (images.Count == 0))
                            {
                                keepTrying = true;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            // failed to find objects based on the search, abandon process
                            break;
                        }

                        var addedString = String.Format("-{0}", counter);
                        name = baseName + addedString;
                        ++counter;
                    }
                    newPortrait.Name = name;

                    if (newRowIndex == 0)
                    {
                        newPortrait.Primary = true;
                    }
                    // The Images object is kept in the row's Tag, with the name in column 0 and
                    // the primary flag in column 3; the code below reads the object back from the
                    // Tag.
                    dgvPortraits.Rows[newRowIndex].Tag = newPortrait;
                    dgvPortraits.Rows[newRowIndex].Cells[0].Value = newPortrait.Name;
                    dgvPortraits.Rows[newRowIndex].Cells[3].Value = newPortrait.Primary;
                    var newPortraitObject = (Images)dgvPortraits.Rows[newRowIndex].Tag;
                    // Re-encodes the decoded bitmap as JPEG whatever the chip's format was, and
                    // stores those bytes as the image data.
                    using (var ms = new MemoryStream())
                    {
                        newBitMap.Save(ms, ImageFormat.Jpeg);
                        newPortraitObject.Image = ms.ToArray();
                    }
                    // An oversized image only draws a warning; it stays attached to the row.
                    bool imageValid = newPortraitObject.ValidateImageSize();
                    if (!imageValid)
                        MessageBox.Show(Resources.ImageTooBig, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    var imageCaptureDate = SoftwareHouse.NextGen.Common.SecurityObjects.Personnel.UTCNowNoMilliseconds(true);
                    newPortraitObject.ImageCaptureDate = imageCaptureDate.ToLocalTime();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Returns one more than the highest number in non-deleted portrait names, or 0 if none has
        /// one. The number is the text between the first '-' and the next ')', so a name whose text
        /// after '-' starts "2)" gives 3.
        /// </summary>
        private int GetNumberInPortraitName()
        {
            int number = 0;
            int portraitCount = 0;
            foreach (var item in DataObject.Container)
            {
                // Images marked for deletion are skipped, so a deleted portrait's number can be
                // reused.
                if (item is Images && !(item as DataServiceObject).MarkForDeletion)
                {
                    portraitCount++;
                    var img = (Images)item;
                    if (img.ImageType == ImageType.Portrait)
                    {
                        var name = img.Name;
                        if (name.IndexOf('-') > -1)
                        {
                            var temp = name.Substring(name.IndexOf('-') + 1);
                            if (temp.IndexOf(')') > 0)
                            {
                                try
                                {
                                    // A non-numeric part such as "a" in "x-a)" throws here and the
                                    // empty catch skips that name.
                                    var numb = int.Parse(temp.Substring(0, temp.IndexOf(')')));
                                    if (numb >= number)
                                    {
                                        number = numb + 1;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
                if (portraitCount == 0)
                    number = 0;
            }
            return number;
        }

        /// <summary>
        /// A control that is not found is not an error; the value is dropped.
        /// </summary>
        private void SetControlText(Control.ControlCollection controls, string controlName, string value)
        {
            var control = (Control)FindControlByName(controls, controlName);
            if (control == null) return;
            control.InvokeIfRequired(
                x => x.Text = value
                );
        }

        /// <summary>
        /// Depth-first search that checks each control before its children; the first match in that
        /// order is returned, and the name comparison is ordinal and case-sensitive.
        /// </summary>
        private object FindControlByName(Control.ControlCollection controls, string name)
        {
            foreach (Control ctrl in controls)
            {
                // Determine if this control is the one being looked for, and if so, return it
                if (ctrl.Name.Equals(name))
                {
                    return ctrl;
                }

                // Only look further down this route if the control has children
                if (ctrl.HasChildren)
                {
                    // Recursively call FindControlByName while iterating
                    var foundCtrl = FindControlByName(ctrl.Controls, name);

                    // Return control only if it has been found
                    if (foundCtrl != null)
                    {
                        return foundCtrl;
                    }
                }
            }

            // Didn't find it
            return null;
        }

        /// <summary>
        /// Compares each ancestor's full type name with PersonnelEditControl's and returns the
        /// first match. Returns null when there is no parent or the top of the chain is reached.
        /// Matching by exact name means a type derived from PersonnelEditControl is not found.
        /// </summary>
        private PersonnelEditControl GetPersonnelEditControl()
        {
            var parent = this.Parent;
            if (parent == null) return null;
            var name = parent.GetType().FullName;
            while (name != null && !name.Equals("SoftwareHouse.NextGen.Client.ClientComponents.Personnel.PersonnelEditControl"))
            {
                if (parent.Parent != null)
                {
                    parent = parent.Parent;
                    name = parent.GetType().FullName;
                }
                else
                    return null;
            }
            return parent as PersonnelEditControl;
        }

        /// <summary>
        /// StreamSource has to be set between BeginInit and EndInit for the WPF image to load from
        /// the bytes.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage ImageFromBuffer(Byte[] bytes)
        {
            MemoryStream stream = new MemoryStream(bytes);
            System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Encodes any System.Drawing image as JPEG and returns the encoded bytes.
        /// </summary>
        public byte[] GetImageBytes(Image image)
        {
            var memoryStream = new MemoryStream();
            image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
            return memoryStream.ToArray();
        }

        #endregion
        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnReadData = new System.Windows.Forms.Button();
            this.btnEidPhoto = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnReadData
            // 
            this.btnReadData.Location = new System.Drawing.Point(0, 0);
            this.btnReadData.Name = "btnReadData";
            this.btnReadData.Size = new System.Drawing.Size(126, 34);
            this.btnReadData.TabIndex = 0;
            this.btnReadData.Text = "eID Data";
            this.btnReadData.UseVisualStyleBackColor = true;
            this.btnReadData.Click += new System.EventHandler(this.btnReadData_Click);
            // 
            // btnEidPhoto
            // 
            this.btnEidPhoto.Location = new System.Drawing.Point(139, 0);
            this.btnEidPhoto.Name = "btnEidPhoto";
            this.btnEidPhoto.Size = new System.Drawing.Size(118, 34);
            this.btnEidPhoto.TabIndex = 1;
            this.btnEidPhoto.Text = "eID Photo";
            this.btnEidPhoto.UseVisualStyleBackColor = true;
            this.btnEidPhoto.Click += new System.EventHandler(this.btnEidPhoto_Click);
            // 
            // EclEidPersonnelControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.btnEidPhoto);
            this.Controls.Add(this.btnReadData);
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MinimumSize = new System.Drawing.Size(60, 20);
            this.Name = "EclEidPersonnelControl";
            this.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Size = new System.Drawing.Size(257, 34);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
