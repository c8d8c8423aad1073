using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Valritix.Auto.Setup
{
    /// <summary>
    /// An image inside a setting: the setting file keeps only FileName, and the image itself is
    /// written to and read from RootDir.
    /// </summary>
    public class ImageProp
    {
        public ImageProp()
        {
        }

        public ImageProp(Image image)
        {
            Image = image;
        }

        [JsonIgnore]
        public Image Image { get; set; }

        [JsonIgnore]
        public string RootDir { get; set; }

        public string FileName { get; set; }

        [OnSerializing]
        internal void OnSerializing(StreamingContext context)
        {
            if (Image == null)
            {
                return;
            }
            if (FileName == null)
            {
                FileName = Guid.NewGuid() + ".png";
            }
            Image.Save(Path.Combine(RootDir, FileName), ImageFormat.Png);
        }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // JobFileSaver.Get hands the folder of the setting file in through the context.
            RootDir = (context.Context as SettingParametes)?.RootDir;
            if (FileName != null)
            {
                // Read through memory so the file stays free for the next save.
                Image = Image.FromStream(new MemoryStream(System.IO.File.ReadAllBytes(Path.Combine(RootDir, FileName))));
            }
        }
    }
}
