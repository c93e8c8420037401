using System;
using System.IO;
using System.Text;
using CardReader;
using DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Objects.model;

namespace DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Objects.controller
{
    /// <summary>
    /// Reads the person data and the photo from the eID card in the reader.
    /// </summary>
    public class EidChipController
    {
        private readonly EidCardReader _reader = new EidCardReader();

        /// <summary>
        /// Reads the card's identity file: one "Field=Value" line a field, UTF-8.
        /// </summary>
        public PersonData GetPersonDataFromFile()
        {
            var personData = new PersonData();
            using (var reader = new StringReader(Encoding.UTF8.GetString(_reader.ReadIdentityFile())))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var separator = line.IndexOf('=');
                    if (separator < 1) continue;
                    var property = typeof(PersonData).GetProperty(line.Substring(0, separator).Trim());
                    if (property != null)
                    {
                        property.SetValue(personData, line.Substring(separator + 1).Trim());
                    }
                }
            }
            return personData;
        }

        /// <summary>
        /// Reads the card's photo (JPEG).
        /// </summary>
        public byte[] GetPhotoFile()
        {
            return _reader.ReadPhotoFile();
        }
    }
}
