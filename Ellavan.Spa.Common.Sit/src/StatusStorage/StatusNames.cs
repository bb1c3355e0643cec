namespace Ellavan.Spa.Common.Sit.StatusStorage
{
    // Lost constants, written from their callers: the names under which the status accessors keep
    // operation outcomes in a context's Statuses (they are stored with the status). The two status
    // accessors (CommonStatusClientStorageAccessor, CommonStatusStatusClientStorageAccessor) name
    // the same three operations differently; both get the same texts so that either reads what the
    // other wrote. The texts themselves are inferred from the names.
    internal static class CommonStatusEntityPropery
    {
        public const string ZeroSessionImportError = "ZeroSessionImportError";
        public const string CollectErrors = "CollectErrors";
        public const string IsCollectFinished = "IsCollectFinished";
    }

    internal static class OperationTarget
    {
        public static class Container
        {
            public const string ZeroSessionImport = CommonStatusEntityPropery.ZeroSessionImportError;
        }

        public static class Item
        {
            public const string Collect = CommonStatusEntityPropery.CollectErrors;
            public const string CollectFinished = CommonStatusEntityPropery.IsCollectFinished;
        }
    }
}
