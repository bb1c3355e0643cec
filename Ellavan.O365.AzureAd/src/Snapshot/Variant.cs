/*
 * Holds one value of several kinds together with a tag naming the kind last set. Each SetValue
 * writes its own field and retags; the other fields keep their earlier values. The getters return
 * their field without checking the tag, so after SetValue(5) then SetValue("x"), ValueType is
 * String yet GetInt32 still yields 5.
 */
using System;
using ValueType = Ellavan.O365.AzureAd.Snapshot.ValueType;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class Variant
    {
        public void SetValue(string value)
        {
            SetValueType(ValueType.String);
            _stringValue = value;
        }

        public void SetValue(int value)
        {
            SetValueType(ValueType.Int32);
            _intValue = value;
        }

        public void SetValue(Guid value)
        {
            SetValueType(ValueType.Guid);
            _guidValue = value;
        }

        public void SetValue(GroupType value)
        {
            SetValueType(ValueType.GroupType);
            _groupType = value;
        }

        public string GetString()
        {
            return _stringValue;
        }

        public int GetInt32()
        {
            return _intValue;
        }

        public Guid GetGuid()
        {
            return _guidValue;
        }

        public GroupType GetGroupType()
        {
            return _groupType;
        }

        public ValueType ValueType => _type;

        private void SetValueType(ValueType newType)
        {
            _type = newType;
        }

        #region Private

        private string _stringValue;
        private int _intValue;
        private Guid _guidValue;
        private GroupType _groupType;
        /// <summary>
        /// Holds the default enum value until any SetValue call.
        /// </summary>
        private ValueType _type;

        #endregion
    }
}
