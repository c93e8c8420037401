// Stand-in for the host's personnel record and its images (not the real SDK): only what the
// plug-in controls use. Properties live in the object's property store, as the host's columns.
using System;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.NextGen.Common.SecurityObjectDefinitions;

namespace SoftwareHouse.NextGen.Common.SecurityObjectDefinitions
{
    public enum ImageType
    {
        Portrait = 0,
        Signature = 1
    }
}

namespace SoftwareHouse.NextGen.Common.SecurityObjects
{
    public class Personnel : DataServiceObject
    {
        /// <summary>Default name of a new portrait: {0} the word "Portrait", {1} the person's ObjectID, {2} a number.</summary>
        public static readonly string ImageFormatPortaitDefault = "{0} ({1}-{2})";

        public int ObjectID
        {
            get { return this["ObjectID"] is int id ? id : 0; }
        }

        /// <summary>A new image of this person, put in its container to be saved with it.</summary>
        public Images NewImage()
        {
            var image = new Images { ParentClassType = GetType() };
            Container.Add(image);
            return image;
        }

        /// <summary>Now, without the milliseconds; as a UTC time when asked for.</summary>
        public static DateTime UTCNowNoMilliseconds(bool utcKind)
        {
            var now = DateTime.UtcNow;
            return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, utcKind ? DateTimeKind.Utc : DateTimeKind.Unspecified);
        }
    }

    public class Images : DataServiceObject
    {
        /// <summary>The largest image the host stores, in bytes.</summary>
        public const int MaxImageSize = 512 * 1024;

        public ImageType ImageType
        {
            get { return (ImageType)Convert.ToInt32(this["ImageType"] ?? 0); }
            set { this["ImageType"] = value; }
        }

        public bool Primary
        {
            get { return this["Primary"] is bool primary && primary; }
            set { this["Primary"] = value; }
        }

        public Type ParentClassType
        {
            get { return this["ParentClassType"] as Type; }
            set { this["ParentClassType"] = value; }
        }

        public string Name
        {
            get { return this["Name"] as string; }
            set { this["Name"] = value; }
        }

        public byte[] Image
        {
            get { return this["Image"] as byte[]; }
            set { this["Image"] = value; }
        }

        public DateTime ImageCaptureDate
        {
            get { return this["ImageCaptureDate"] is DateTime date ? date : DateTime.MinValue; }
            set { this["ImageCaptureDate"] = value; }
        }

        public bool ValidateImageSize()
        {
            return Image == null || Image.Length <= MaxImageSize;
        }
    }
}
