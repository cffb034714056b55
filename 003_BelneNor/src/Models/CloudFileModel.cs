/*
 * Adds a stream and a Filename alias to the web API's file model; Filename reads and writes the
 * inherited Path.
 */
using SyranexWebAPI.Models;
using System.IO;

namespace BelneNor.Models
{
   
    public class CloudFileModel : FileModel
    {
        public string Filename
        {
            get { return Path; }
            set { Path = value; }
        }

        public Stream Stream { get; set; }

        public CloudFileModel()
        {

        }
    }
}
