/*
 * Loads the suffixes the eID personnel control appends to "textBox" or "dateTimePicker" to find
 * the form control for each eID field. They come from the appSettings of the config file belonging
 * to this assembly. The constructor does all the work, and the properties hold the results, which
 * the control reads through IImportFileElementNames. Each appSettings key equals the property it
 * fills. If the config cannot be opened every property stays null, and the control then skips
 * every field, as it does for missing or empty keys.
 */
using System;
using System.Configuration;
using DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Client.interfaces;


namespace DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Client.configuration
{

    public class CCureImportFileElementNamesFromAppConfig : IImportFileElementNames
    {
        /// <summary>
        /// An appSettings entry with key FirstNames and value FirstName, for example, makes the
        /// control fill textBoxFirstName.
        /// </summary>
        private static readonly string FirstNamesKey = "FirstNames";
        private static readonly string LastNameKey = "LastName";
        private static readonly string CardNumberKey = "CardNumber";
        private static readonly string ChipNumberKey = "ChipNumber";
        private static readonly string ValidityBeginDateKey = "ValidityBeginDate";
        private static readonly string ValidityEndDateKey = "ValidityEndDate";
        private static readonly string IssuingCityKey = "IssuingCity";
        private static readonly string NationalNumberKey = "NationalNumber";
        private static readonly string NationalityKey = "Nationality";
        private static readonly string LocationOfBirthKey = "LocationOfBirth";
        private static readonly string DateOfBirthKey = "DateOfBirth";
        private static readonly string GenderKey = "Gender";
        private static readonly string NameKey = "Name";
        private static readonly string FirstLetterOfThirdGivenNameKey = "FirstLetterOfThirdGivenName";
        private static readonly string NobleConditionKey = "NobleCondition";
        private static readonly string DocumentTypeKey = "DocumentType";
        private static readonly string SpecialStatusKey = "SpecialStatus";
        private static readonly string DuplicateKey = "Duplicate";
        private static readonly string SpecialOrganizationKey = "SpecialOrganization";
        private static readonly string DateAndCountryOfProtectionKey = "DateAndCountryOfProtection";

        public CCureImportFileElementNamesFromAppConfig()
        {
            Configuration config = null;
            // OpenExeConfiguration reads this path plus ".config", so for an assembly file
            // Plugin.dll it reads Plugin.dll.config rather than the host program's config.
            string exePath = this.GetType().Assembly.Location;
            try
            {
                config = ConfigurationManager.OpenExeConfiguration(exePath);
            }
            catch (Exception)
            {
                // Open failures are swallowed: the object is still built, with all properties
                // null.
                return;
            }
            if (config == null)
            {
                return;
            }

            FirstNames = AppSettingLoader.GetAppSetting(config, FirstNamesKey);
            LastName = AppSettingLoader.GetAppSetting(config, LastNameKey);
            CardNumber = AppSettingLoader.GetAppSetting(config, CardNumberKey);
            // ChipNumber is stored here, but IImportFileElementNames does not declare it, so the
            // personnel control, which reads only through that interface, never sees it.
            ChipNumber = AppSettingLoader.GetAppSetting(config, ChipNumberKey);
            ValidityBeginDate = AppSettingLoader.GetAppSetting(config, ValidityBeginDateKey);
            ValidityEndDate = AppSettingLoader.GetAppSetting(config, ValidityEndDateKey);
            IssuingCity = AppSettingLoader.GetAppSetting(config, IssuingCityKey);
            NationalNumber = AppSettingLoader.GetAppSetting(config, NationalNumberKey);
            Nationality = AppSettingLoader.GetAppSetting(config, NationalityKey);
            LocationOfBirth = AppSettingLoader.GetAppSetting(config, LocationOfBirthKey);
            DateOfBirth = AppSettingLoader.GetAppSetting(config, DateOfBirthKey);
            Gender = AppSettingLoader.GetAppSetting(config, GenderKey);
            Name = AppSettingLoader.GetAppSetting(config, NameKey);
            FirstLetterOfThirdGivenName = AppSettingLoader.GetAppSetting(config, FirstLetterOfThirdGivenNameKey);
            NobleCondition = AppSettingLoader.GetAppSetting(config, NobleConditionKey);
            DocumentType = AppSettingLoader.GetAppSetting(config, DocumentTypeKey);
            SpecialStatus = AppSettingLoader.GetAppSetting(config, SpecialStatusKey);
            Duplicate = AppSettingLoader.GetAppSetting(config, DuplicateKey);
            SpecialOrganization = AppSettingLoader.GetAppSetting(config, SpecialOrganizationKey);
            DateAndCountryOfProtection = AppSettingLoader.GetAppSetting(config, DateAndCountryOfProtectionKey);
        }

        /// <summary>
        /// The public setters allow values to be changed after loading; code using
        /// IImportFileElementNames sees only the getters.
        /// </summary>
        public string FirstNames { get; set; }
        public string LastName { get; set; }
        public string CardNumber { get; set; }
        public string ChipNumber { get; set; }
        public string ValidityBeginDate { get; set; }
        public string ValidityEndDate { get; set; }
        public string IssuingCity { get; set; }
        public string Nationality { get; set; }
        public string NationalNumber { get; set; }
        public string LocationOfBirth { get; set; }
        public string DateOfBirth { get; set; }
        public string Gender { get; set; }
        public string Name { get; set; }
        public string FirstLetterOfThirdGivenName { get; set; }
        public string NobleCondition { get; set; }
        public string DocumentType { get; set; }
        public string SpecialStatus { get; set; }
        public string Duplicate { get; set; }
        public string SpecialOrganization { get; set; }
        public string DateAndCountryOfProtection { get; set; }
    }
}
