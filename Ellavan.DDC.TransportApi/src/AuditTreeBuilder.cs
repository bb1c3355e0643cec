/*
 * Turns API result objects (sources, taxonomies, source and container statistics, documents and
 * paged children) into IACNode trees for the audit layer. Each public Build method creates a named
 * root through ACNodeFactory and adds one child per input item, built by a private Map helper that
 * copies fields into attributes. Wherever a taxonomy id is emitted, it is first converted through
 * docService.GetTaxonomyIntegerId, so the "id" attribute holds that integer rather than the item's
 * own TaxonomyId. Document nodes nest their own "Taxonomies" subtree, whose names come from the
 * taxonomy store. The class is static and keeps no state between calls.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.DDC.API;

/// <summary>
/// This mapper wrap business objects into chinking tree.
/// </summary>
internal static class AuditTreeBuilder {
	/// <summary>
	/// An empty sequence gives a bare "Sources" root; a null sequence makes the foreach throw.
	/// </summary>
	public static IACNode BuildSourcesTree(IEnumerable<IxdevoSource> sources) {
		IACNode root = ACNodeFactory.CreateNode("Sources");
		foreach (var source in sources) {
			root.AddChild(MapSource(source));
		}
		return root;
	}

	/// <summary>
	/// The overload is chosen by element type: this one builds a "Taxonomies" root of id/name
	/// pairs, while the next builds a "SourcesStats" root.
	/// </summary>
	public static IACNode BuildSourceStatsTree(IEnumerable<IxdevoTaxonomy> taxonomies, IRefreshable docService) {
		IACNode root = ACNodeFactory.CreateNode("Taxonomies");
		foreach (var taxonomy in taxonomies) {
			root.AddChild(MapTaxonomy(taxonomy, docService));
		}
		return root;
	}

	public static IACNode BuildSourceStatsTree(IEnumerable<IxdevoSourceStat> sourcesStats, IRefreshable docService) {
		IACNode root = ACNodeFactory.CreateNode("SourcesStats");
		foreach (var stat in sourcesStats) {
			root.AddChild(MapSourceStat(stat, docService));
		}
		return root;
	}

	/// <summary>
	/// Count nodes are added first and the details node goes last, only when ContainerDetails is
	/// non-null; ContainerTaxonomyCounts itself has no null guard.
	/// </summary>
	public static IACNode BuildContainerStatsTree(IxdevoContainerStats stats, IRefreshable docService) {
		IACNode root = ACNodeFactory.CreateNode("Result");
		foreach (var containertaxonomiCount in stats.ContainerTaxonomyCounts) {
			root.AddChild(MapContainerStat(containertaxonomiCount, docService));
		}
		if (stats.ContainerDetails != null) {
			root.AddChild(BuildContainerDetailsNode(stats.ContainerDetails));
		}
		return root;
	}

	/// <summary>
	/// Attributes are copied exactly as given, so both the numeric ids and their names appear side
	/// by side on the node.
	/// </summary>
	public static IACNode BuildContainerDetailsNode(IxdevoContainerDetails details) {
		IACNode result = ACNodeFactory.CreateNode("ContainerDetails");
		result.SetAttribute("ServerName", details.ServerName);
		result.SetAttribute("DatabaseId", details.DatabaseId);
		result.SetAttribute("DatabaseName", details.DatabaseName);
		result.SetAttribute("SchemaId", details.SchemaId);
		result.SetAttribute("SchemaName", details.SchemaName);
		result.SetAttribute("TableId", details.TableId);
		result.SetAttribute("TableName", details.TableName);
		return result;
	}

	/// <summary>
	/// Each entry becomes an unnamed child under a root named "Pagers", and the input order is
	/// kept.
	/// </summary>
	public static IACNode BuildSourcesChildrenTree(IxdevoApiSourcesChildrenList pagedResult) {
		IACNode root = ACNodeFactory.CreateNode("Pagers");
		foreach (var sourcesChildren in pagedResult.SourcesChildren) {
			root.AddChild(BuildSourcesChildrenNode(sourcesChildren));
		}
		return root;
	}

	public static IACNode BuildSourcesChildrenNode(IxdevoApiSourcesChildren sourcesChildren) {
		IACNode node = ACNodeFactory.CreateNode();
		node.SetAttribute("PageId", sourcesChildren.PageId);
		node.SetAttribute("Type", sourcesChildren.Type);
		node.SetAttribute("PageUrl", sourcesChildren.PageUrl);
		return node;
	}

	/// <summary>
	/// The "id" attribute is the integer from docService, not taxonomy.Id.
	/// </summary>
	private static IACNode MapTaxonomy(IxdevoTaxonomy taxonomy, IRefreshable docService) {
		int id = docService.GetTaxonomyIntegerId(taxonomy.Id);
		IACNode node = ACNodeFactory.CreateNode();
		node.SetAttribute("id", id);
		node.SetAttribute("name", taxonomy.Name);

		return node;
	}

	public static IACNode BuildDocumentsTree(IxdevoDocuments documents, IIxdevoTaxonomyStore sourceSet, IRefreshable docService) {
		IACNode root = ACNodeFactory.CreateNode("Documents");
		foreach (var document in documents.Documents) {
			root.AddChild(MapDocument(document, sourceSet, docService));
		}
		return root;
	}

	/// <summary>
	/// The "Taxonomies" child is always added, so a document with no classifications still carries
	/// an empty "Taxonomies" node.
	/// </summary>
	private static IACNode MapDocument(IxdevoDocument document, IIxdevoTaxonomyStore sourceSet, IRefreshable docService) {
		IACNode node = ACNodeFactory.CreateNode();
		node.SetAttribute("id", document.PageId);
		node.SetAttribute("parentDocId", document.ParentPageId);
		node.SetAttribute("path", document.PageUrl);
		node.SetAttribute("originId", document.ObjectId);
		node.SetAttribute("date", document.ClassificationDate);
		node.SetAttribute("sourceId", document.SourceId);

		IACNode taxonomies = ACNodeFactory.CreateNode("Taxonomies");
		// Classifications that the comparer treats as equal produce only one child, so a taxonomy
		// listed twice on a page appears once.
		foreach (var pageTaxonomy in document.Classifications.Distinct(new IxdevoClassificationEqualityComparer())) {
			taxonomies.AddChild(MapDocumentClassification(pageTaxonomy, sourceSet, docService));
		}
		node.AddChild(taxonomies);

		return node;
	}

	private static IACNode MapDocumentClassification(IxdevoClassification classification, IIxdevoTaxonomyStore sourceSet, IRefreshable docService) {
		// The name comes from the store and the integer id from docService, both looked up by the
		// same TaxonomyId.
		string taxonomyName = sourceSet.GetTaxonomy(classification.TaxonomyId).Name;
		int taxonomyIntId = docService.GetTaxonomyIntegerId(classification.TaxonomyId);
		IACNode node = ACNodeFactory.CreateNode();
		node.SetAttribute("id", taxonomyIntId);
		node.SetAttribute("name", taxonomyName);

		return node;
	}

	/// <summary>
	/// Unlike the taxonomy mappers, source ids are emitted as-is with no docService conversion.
	/// </summary>
	private static IACNode MapSource(IxdevoSource source) {
		IACNode node = ACNodeFactory.CreateNode();
		node.SetAttribute("id", source.Id);
		node.SetAttribute("name", source.Name);
		node.SetAttribute("originId", source.ObjectId);

		return node;
	}

	/// <summary>
	/// "id" is the converted taxonomy id, while "sourceId" keeps the source's own id.
	/// </summary>
	private static IACNode MapSourceStat(IxdevoSourceStat sourceStat, IRefreshable docService) {
		int taxonomyIntId = docService.GetTaxonomyIntegerId(sourceStat.TaxonomyId);
		IACNode node = ACNodeFactory.CreateNode();
		node.SetAttribute("sourceId", sourceStat.SourceId);
		node.SetAttribute("count", sourceStat.Count);
		node.SetAttribute("id", taxonomyIntId);
		return node;
	}

	private static IACNode MapContainerStat(IxdevoContainerStat containerStat, IRefreshable docService) {
		int taxonomyIntId = docService.GetTaxonomyIntegerId(containerStat.TaxonomyId);
		IACNode node = ACNodeFactory.CreateNode();
		node.SetAttribute("count", containerStat.Count);
		node.SetAttribute("id", taxonomyIntId);
		return node;
	}
}
