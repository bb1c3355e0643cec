/*
 * Builds product license state and feature lists from a configuration node given at construction,
 * which must not be null. Features come from the child nodes of one named child, each read for a
 * name attribute and an enabled attribute. Status and edition come from a SettingsReader's primary
 * and secondary values. Every call reads the node afresh and returns new objects.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;
using Ellavan.Common.AuditCore.ConfigurationServer.ProductLicenseState;

sealed class ProductLicenseStateReader : IProductStateReader
{
    /// <summary>
    /// A missing features child yields an empty list. Each child node is disposed after it is read,
    /// and a child lacking either attribute is skipped, while an empty name makes ProductFeature
    /// throw. Status and edition are set only when their number is a defined enum member and are
    /// otherwise left null: primary 2 gives Freeware, primary 7 gives null, secondary 3 gives
    /// Advanced.
    /// </summary>
    readonly IACNode productLicenseStateNode; public ProductLicenseStateReader(IACNode productLicenseStateNode) { if (productLicenseStateNode == null) { throw new ArgumentNullException("productLicenseStateNode"); } this.productLicenseStateNode = productLicenseStateNode; } public IEnumerable<ProductFeature> ReadProductFeatures() { var productFeatures = new List<ProductFeature>(); using (var productFeaturesNode = productLicenseStateNode.CheckChildByName(LicenseKeys.ProductLicenseKeys.ProductStateKeys.StateKeyBo)) { if (productFeaturesNode == null) { return productFeatures; } var childrenDict = productFeaturesNode.GetChildrenDict(); foreach (var kvp in childrenDict) { using (var productFeatureNode = kvp.Value) { var enabledNode = productFeatureNode.CheckAttribute(LicenseKeys.ProductLicenseKeys.ProductStateKeys.ProductSubStateKeys.SubStateKeyBr); var featureNameNode = productFeatureNode.CheckAttribute(LicenseKeys.ProductLicenseKeys.ProductStateKeys.ProductSubStateKeys.SubStateKeyBs); if (enabledNode == null || featureNameNode == null) { continue; } productFeatures.Add(new ProductFeature(featureNameNode.GetString(), enabledNode.GetBool())); } } } return productFeatures; } public IProductLicenseState ReadProductLicenseState() { var reader = new SettingsReader(productLicenseStateNode); ProductLicenseStatus? productLicenseStatus = null; ProductEdition? productEdition = null; if (reader.GetPrimaryValue().HasValue) { if (Enum.IsDefined(typeof(ProductLicenseStatus), reader.GetPrimaryValue().Value)) { productLicenseStatus = (ProductLicenseStatus)reader.GetPrimaryValue().Value; } } if (reader.GetSecondaryValue().HasValue) { if (Enum.IsDefined(typeof(ProductEdition), reader.GetSecondaryValue().Value)) { productEdition = (ProductEdition)reader.GetSecondaryValue().Value; } } var productLicenseState = new ProductLicenseStateRecord(); productLicenseState.SetLicenseStatus(productLicenseStatus); productLicenseState.SetEdition(productEdition); return productLicenseState; }
}
