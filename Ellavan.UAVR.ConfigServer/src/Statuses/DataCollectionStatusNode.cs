using System;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;
using System.Globalization;

namespace Ellavan.UAVR.ConfigServer.Statuses
{
    public class DataCollectionStatusNode : IACNodeCompatible
    {
        readonly IACNode _node;
        public DataCollectionStatusNode(IACNode node)
        {
            _node = node;
            // Every attribute that is missing gets a default, so the getters below find a value to
            // read on a new node.
            InitializeNode();
        }

        #region IACNodeCompatible methods

        public IACNode GetNode()
        {
            return _node.CloneNode(true);
        }

        public void Dispose()
        {
            _node.Dispose();
        }
        #endregion

        #region Class methods
        void InitializeNode()
        {
            if (null == _node.CheckAttribute(ACStatusAttributes.IdName))
                _node.SetAttribute(ACStatusAttributes.IdName, Guid.NewGuid());
            if (null == _node.CheckAttribute(ACStatusAttributes.Description))
                _node.SetAttribute(ACStatusAttributes.Description, string.Empty);
            if (null == _node.CheckAttribute(ACStatusAttributes.State))
                _node.SetAttribute(ACStatusAttributes.State, string.Empty);
            if (null == _node.CheckAttribute(ACStatusAttributes.StatusDateTime))
                _node.SetAttribute(ACStatusAttributes.StatusDateTime,
                                   StatusDateParser.FormatStatusDate(DateTime.UtcNow));
            if (null == _node.CheckAttribute(ACStatusAttributes.LastDataCollectionTime))
                _node.SetAttribute(ACStatusAttributes.LastDataCollectionTime,
                                   StatusDateParser.FormatStatusDate(DateTime.UtcNow));
        }

        #endregion

        #region Class properties
        static class StatusDateParser
        {
            /// <summary>
            /// The date and time of day are stored: 14:30 UTC on 31 January 2025 becomes
            /// "20250131143000". A value stored as a date alone ("20250131") still reads as
            /// midnight.
            /// </summary>
            static readonly string[] Formats = new[] { "yyyyMMddHHmmss", "yyyyMMdd" };

            public static DateTime ParseStatusDate(string value)
            {
                DateTime result;
                // Null provider means the current culture; any string in neither format throws
                // ArgumentException.
                if (!DateTime.TryParseExact(value, Formats, null, DateTimeStyles.None, out result))
                {
                    throw new ArgumentException(value);
                }

                return result;
            }

            public static string FormatStatusDate(DateTime value)
            {
                return value.ToString(Formats[0]);
            }
        }

        public Guid Identifier
        {
            get { return _node.GetAttributeGuid(ACStatusAttributes.IdName); }
            set { _node.SetAttribute(ACStatusAttributes.IdName, value); }
        }

        public string Description
        {
            get { return _node.GetAttributeString(ACStatusAttributes.Description); }
            set { _node.SetAttribute(ACStatusAttributes.Description, value); }
        }

        public string State
        {
            get { return _node.GetAttributeString(ACStatusAttributes.State); }
            set { _node.SetAttribute(ACStatusAttributes.State, value); }
        }

        public DateTime StatusDateTime
        {
            get { return StatusDateParser.ParseStatusDate(_node.GetAttributeString(ACStatusAttributes.StatusDateTime)); }
            set { _node.SetAttribute(ACStatusAttributes.StatusDateTime, StatusDateParser.FormatStatusDate(value)); }
        }

        public DateTime LastDataCollectionTime
        {
            get
            {
                return StatusDateParser.ParseStatusDate(_node.GetAttributeString(ACStatusAttributes.LastDataCollectionTime));
            }
            set { _node.SetAttribute(ACStatusAttributes.LastDataCollectionTime, StatusDateParser.FormatStatusDate(value)); }
        }
        #endregion
    }
}
