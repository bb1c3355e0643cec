// 101 (Ellavan.O365.AzureActivityDataProvider) uses this part's internal helpers: the string
// extensions in CollectionExtensions and AzureAdAuditData.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Ellavan.O365.AzureActivityDataProvider")]
// 111 (Ellavan.O365.ExchangeOnline) builds its management API path manager on RepositoryExchangeTenantPathManager.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Ellavan.O365.ExchangeOnline")]
