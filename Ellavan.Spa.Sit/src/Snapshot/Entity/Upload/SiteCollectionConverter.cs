/*
 * Turns objects from a site collection snapshot into configuration-repository objects for upload.
 * Each public method fills a ConfRepComputerObject2 from ConfObjectConverter.MakeConfObject with a
 * name, path, type and computer name, then pairs it with a property list built by a private
 * helper. Every object carries a SiteCollectionId property. Webs and unknown-parent placeholders
 * also carry AnonymousPolicy. The upload shortcut and the incremental flag given at construction
 * are reused for every object.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Spa.Sit.Collect;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Utils;
  
namespace Ellavan.Spa.Sit.Upload.Importer.Farm {
    class SiteCollectionConverter {

        public SiteCollectionConverter ( string uploadShortcut, bool isIncremental) {
            this.uploadShortcut = uploadShortcut;
            this.isIncremental = isIncremental;
        }

        /// <summary>
        /// Builds a placeholder for an object whose parent could not be resolved. It has no name or
        /// path and the type "UnknownParent", and its properties record the site collection and
        /// parent web it belongs under.
        /// </summary>
        public ConfRepObjectValue2 ConvertUnknownParentToConfObject(int anonimationPolicy, int webId, int scId, string computerName) {
            Ellavan.Common.SitLib.Upload.DataBase.ConfRep.ConfRepComputerObject2 objectData = ConfObjectConverter.MakeConfObject ( this.uploadShortcut, this.isIncremental  );
            objectData.ObjectName = null;
            objectData.ObjectPath = null;
            objectData.ObjectType = "UnknownParent";
            objectData.ComputerName = computerName;
            // Unlike the SPObject overload, this one passes no native id to ConfRepObjectValue2.
            return new ConfRepObjectValue2 ( objectData, MakeUnknowPropertyValues(anonimationPolicy, webId, scId) );
        }
        /// <summary>
        /// Properties are added in the order SiteCollectionId, ParentWebId, AnonymousPolicy, and
        /// each integer is formatted by PropFormatter.IntegerToDecimalString.
        /// </summary>
        IList<IConfRepObjectPropertyValue> MakeUnknowPropertyValues( int anonimationPolicy, int webId, int scId) {
            List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>();
            propertyValues.Add ( ConfObjectConverter.MakePropertyValue( "SiteCollectionId", PropFormatter.IntegerToDecimalString( scId ) ));
            propertyValues.Add ( ConfObjectConverter.MakePropertyValue( "ParentWebId", PropFormatter.IntegerToDecimalString( webId ) ));
            propertyValues.Add ( ConfObjectConverter.MakePropertyValue( "AnonymousPolicy", PropFormatter.IntegerToDecimalString( anonimationPolicy ) ));
            return propertyValues;
        }

        public ConfRepObjectValue2 ConvertToConfObject(SPObject obj, string siteCollectionUrl, int siteCollectionId, string computerName) {
            Ellavan.Common.SitLib.Upload.DataBase.ConfRep.ConfRepComputerObject2 objectData = ConfObjectConverter.MakeConfObject ( uploadShortcut, isIncremental );
            objectData.ObjectName = obj.Name;
            // The stored path is UrlHelper.Combine of the site collection URL and the object's
            // URL, not obj.Url alone.
            objectData.ObjectPath = UrlHelper.Combine( siteCollectionUrl, obj.Url );
            // Five types get a fixed string. Any other value falls back to the enum's ToString, so
            // an ObjectType with no case of its own is still uploaded rather than rejected.
            switch ( obj.Type ) {
                case ObjectType.Web:  objectData.ObjectType = "Web"; break;
                case ObjectType.ListItemFile: objectData.ObjectType = "ListItemFile"; break;
                case ObjectType.ListItemFolder: objectData.ObjectType = "ListItemFolder"; break;
                case ObjectType.List: objectData.ObjectType = "List"; break;
                case ObjectType.ListItem: objectData.ObjectType = "ListItem"; break;
                default: objectData.ObjectType = obj.Type.ToString(); break;
            }
            objectData.ComputerName = computerName;
            // The object's NativeId goes along as the third argument, which the group and user
            // overloads do not supply.
            return new ConfRepObjectValue2 ( objectData, MakePropertyValues(obj, siteCollectionId), obj.NativeId );
        }

        IList<IConfRepObjectPropertyValue> MakePropertyValues(SPObject obj, int scId) {
            List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>();
            propertyValues.Add ( ConfObjectConverter.MakePropertyValue( "SiteCollectionId", PropFormatter.IntegerToDecimalString( scId ) ));
            // Only webs carry AnonymousPolicy; lists, list items, files and folders get just the
            // SiteCollectionId.
            if ( obj.Type == ObjectType.Web ) {
                // The unchecked conversion to ulong cannot throw even in a checked build. If the
                // policy is a signed value, a negative one wraps, so -1 would be written as
                // 18446744073709551615.
                propertyValues.Add ( ConfObjectConverter.MakePropertyValue( "AnonymousPolicy", PropFormatter.IntegerToDecimalString( (unchecked( (ulong)obj.AnonymousPolicy ) ) ) ));
            }
            return propertyValues;
        }

        public ConfRepObjectValue2 ConvertToConfObject(SPGroup spGroup, int scId, string computerName) {
            Ellavan.Common.SitLib.Upload.DataBase.ConfRep.ConfRepComputerObject2 objectData = ConfObjectConverter.MakeConfObject ( uploadShortcut, isIncremental );
            objectData.ObjectName = spGroup.Name;
            objectData.ObjectPath = null;
            objectData.ObjectType = "Group";
            // A fresh random GUID is made on each call, so converting the same group twice yields
            // two different ObjectGUID values.
            objectData.ObjectGUID = Guid.NewGuid().ToString();
            objectData.ComputerName = computerName;
            return new ConfRepObjectValue2 ( objectData, MakePropertyValues(spGroup, scId) );
        }
        IList<IConfRepObjectPropertyValue> MakePropertyValues(SPGroup spGroup, int scId) {
            List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>();
            propertyValues.Add ( ConfObjectConverter.MakePropertyValue( "SiteCollectionId", PropFormatter.IntegerToDecimalString( scId ) ));
            return propertyValues;
        }

        public ConfRepObjectValue2 ConvertToConfObject(SPUser spUser, int scId, string computerName) {
            Ellavan.Common.SitLib.Upload.DataBase.ConfRep.ConfRepComputerObject2 objectData = ConfObjectConverter.MakeConfObject ( uploadShortcut, isIncremental );
            objectData.ObjectName = spUser.Name;
            objectData.ObjectPath = null;
            objectData.ObjectType = "User";
            // As with groups, the GUID is new on each call and is not derived from the user.
            objectData.ObjectGUID = Guid.NewGuid().ToString();
            objectData.ComputerName = computerName;
            return new ConfRepObjectValue2 ( objectData, MakePropertyValues(spUser, scId) );
        }

        IList<IConfRepObjectPropertyValue> MakePropertyValues(SPUser spUser, int scId) {
            List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>();
            propertyValues.Add ( ConfObjectConverter.MakePropertyValue( "SiteCollectionId", PropFormatter.IntegerToDecimalString( scId ) ));
            return propertyValues;
        }

        /// <summary>
        /// Set once in the constructor and passed to MakeConfObject by every conversion method.
        /// </summary>
        string uploadShortcut;
        bool isIncremental;
    }
}
