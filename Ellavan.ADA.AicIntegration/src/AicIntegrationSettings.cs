/*
 * Holds two integer settings, an upload queue interval defaulting to 120 seconds and an uploaded
 * group types value defaulting to zero, with a two-line text form.
 */
namespace Ellavan.ADA.AicIntegration
{
    public class AicIntegrationSettings
    {
        private int _uploadQueueInterval = 120; // seconds

        public int UploadQueueInterval
        {
            get
            {
                return _uploadQueueInterval;
            }
            set
            {
                _uploadQueueInterval = value;
            }
        }

        private int _uploadedGroupTypes;

        public int UploadedGroupTypes
        {
            get
            {
                return _uploadedGroupTypes;
            }
            set
            {
                _uploadedGroupTypes = value;
            }
        }

        /// <summary>
        /// The second line labels UploadedGroupTypes as UploadedGroupsThreshold.
        /// </summary>
        public override string ToString()
        {
            return string.Format(@"UploadQueueInterval: {0}" + System.Environment.NewLine + @"UploadedGroupsThreshold: {1}", UploadQueueInterval, UploadedGroupTypes);
        }
    }
}
