/*
 * Declares the configured element-name suffixes the personnel control uses to find the form
 * controls it fills from eID data.
 */
namespace DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Client.interfaces
{
    /// <summary>
    /// An empty or null name means that field is not copied; for the validity dates, a name
    /// starting with "date" selects a date picker instead of a text box.
    /// </summary>
    public interface IImportFileElementNames
    {
        string FirstNames { get; }
        string LastName { get; }
        string CardNumber { get; }
        string ValidityBeginDate { get; }
        string ValidityEndDate { get; }
        string IssuingCity { get; }
        string NationalNumber { get; }
        string Nationality { get; }
        string LocationOfBirth { get; }
        string DateOfBirth { get; }
        string Gender { get; }
        string Name { get; }
        string FirstLetterOfThirdGivenName { get; }
        string NobleCondition { get; }
        string DocumentType { get; }
        string SpecialStatus { get; }
        string Duplicate { get; }
        string SpecialOrganization { get; }
        string DateAndCountryOfProtection { get; }
    }
}
