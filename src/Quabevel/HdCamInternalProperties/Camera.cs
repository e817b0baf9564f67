using System.IO;
using System.Xml.Serialization;

namespace Quabevel.HdCamInternalProperties
{
    /// <summary>
    /// The camera's internal XML model, as the camera sends it for the XMW command.
    /// </summary>
    public class Camera
    {
        public string ModelId;

        public int ImagerCount;

        public Camera()
        { }

        /// <summary>
        /// The model used when the camera has none: the model id is its number of imagers.
        /// </summary>
        public Camera(string modelId)
        {
            ModelId = modelId;
            ImagerCount = int.Parse(modelId);
        }

        public static Camera LoadXml(Stream s)
        {
            return (Camera)new XmlSerializer(typeof(Camera)).Deserialize(s);
        }

        public static Camera LoadXml(string file)
        {
            using (FileStream s = File.OpenRead(file))
                return LoadXml(s);
        }

        /// <summary>
        /// Gives the model the camera's model id when the XML did not name one.
        /// </summary>
        public Camera Extend(string modelId)
        {
            if (ModelId == null)
                ModelId = modelId;
            return this;
        }

        /// <summary>
        /// Takes every value the overrides set.
        /// </summary>
        public void Override(Camera overrides)
        {
            if (overrides.ModelId != null)
                ModelId = overrides.ModelId;
            if (overrides.ImagerCount > 0)
                ImagerCount = overrides.ImagerCount;
        }
    }
}
