// Stand-in for the eID card reader device (not a real reader): the card in the reader is a folder
// holding its identity file (identity.txt, "Field=Value" lines) and its photo (photo.jpg).
// The folder is named by the environment variable EID_CARD_FOLDER, else "card" beside the program.
// No identity file in the folder means no card in the reader.
using System;
using System.IO;

namespace CardReader
{
    public class EidCardReader
    {
        public const string FolderSetting = "EID_CARD_FOLDER";

        public string Folder
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    Environment.GetEnvironmentVariable(FolderSetting) ?? "card");
            }
        }

        public byte[] ReadIdentityFile()
        {
            return ReadCardFile("identity.txt");
        }

        public byte[] ReadPhotoFile()
        {
            return ReadCardFile("photo.jpg");
        }

        private byte[] ReadCardFile(string name)
        {
            if (!File.Exists(Path.Combine(Folder, "identity.txt")))
                throw new InvalidOperationException("No eID card in the reader (" + Folder + ")");
            return File.ReadAllBytes(Path.Combine(Folder, name));
        }
    }
}
