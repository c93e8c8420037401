/*
 * Holds the fields of an eID identity file as strings. EidChipController fills each property by
 * reflection, matching the trimmed text before "=" against the property name. A property is only
 * filled when its name matches a field name exactly; fields with no such property are dropped, and
 * unmatched properties stay null.
 */
namespace DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Objects.model
{
    /// <summary>
    /// The person data read from an eID card's identity file; dates are "dd.MM.yyyy".
    /// </summary>
    public class PersonData
    {
        public string FirstNames { get; set; }
        public string LastName { get; set; }
        public string CardNumber { get; set; }
        public string ValidityBeginDate { get; set; }
        public string ValidityEndDate { get; set; }
        public string IssuingCity { get; set; }
        public string NationalNumber { get; set; }
        public string Nationality { get; set; }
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
