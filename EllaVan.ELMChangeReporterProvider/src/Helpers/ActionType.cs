/*
 * Enumerates five action kinds, from creating rules to toggling alerts.
 */
namespace EllaVan.ELMChangeReporterProvider.Helpers
{
	enum ActionType
	{
		CreateRule,
		EnableAllRules,
		DisableAllRules,
		EnableAlert,
		DisableAlert,
	}
}
