internal static partial class LineSource {
    public static global::System.Collections.Generic.IEnumerable<T> ReadLines<T>(string path, global::System.Func<string, global::System.IO.Stream> openStream, global::System.Func<string, T> selector){
        var args = new LineSource.LineReadArgs<T>();
        args.Path = path;
        args.OpenStream = openStream;
        args.Selector = selector;
        global::Ellavan.SQLA.Sit.Snapshot.Common.CreationPolicyEnumerable<T> enumerable = new global::Ellavan.SQLA.Sit.Snapshot.Common.CreationPolicyEnumerable<T>(args.ajo);
        return enumerable;
    }
        private static global::System.Collections.Generic.IEnumerator<T> EnumerateLines<T>(string path, global::System.Func<string, global::System.IO.Stream> openStream, global::System.Func<string, T> selector){
        global::System.Func<string, T> parser = selector;
        global::System.Func<global::System.IO.TextReader> readerFactory = LineSource.CreateReaderFactory(path, openStream);
        global::System.Collections.Generic.IEnumerator<T> enumerator = new global::TextReaderEnumerator<T>(parser, readerFactory);
        return enumerator;
    }
        private static global::System.Func<global::System.IO.TextReader> CreateReaderFactory(string path, global::System.Func<string, global::System.IO.Stream> openStream){
        var state = new LineSource.PathState();
        state.Path = path;
        state.OpenStream = openStream;
        global::System.Func<global::System.IO.TextReader> factory = new global::System.Func<global::System.IO.TextReader>(state.CreateReader);
        return factory;
    }
        private static global::System.IO.TextReader OpenReader(string path, global::System.Func<string, global::System.IO.Stream> openStream){
        global::System.IO.StreamReader reader = new global::System.IO.StreamReader(openStream(path));
        return reader;
    }
    private sealed class PathState {
        public string Path;

        public global::System.Func<string, global::System.IO.Stream> OpenStream;

        internal global::System.IO.TextReader CreateReader(){
            global::System.IO.TextReader reader = LineSource.OpenReader(this.Path, this.OpenStream);
            return reader;
        }
    }

    private sealed partial class LineReadArgs<T> {
        public string Path;

        public global::System.Func<string, global::System.IO.Stream> OpenStream;

        public global::System.Func<string, T> Selector;
    }
}

internal sealed class ExternalLanguageLoader : global::ObjectLoaderBase<global::Ellavan.SQLA.Sit.ObjectModel.ExternalLanguage>, global::DatabaseCollector, global::IDbLoadable {
    public override global::SitObjectType ObjectKind => global::SitObjectType.ExternalLanguage;

    protected override global::System.Data.IDbCommand CreateCommand() {
        global::System.Data.IDbCommand command = this.Database.CreateExternalLanguagesCommand(this.DbObject.Name);
        return command;
    }

    protected override global::Ellavan.SQLA.Sit.Snapshot.Common.IDisposableConsumer<global::Ellavan.SQLA.Sit.ObjectModel.ExternalLanguage> CreateConsumer() {
        global::Ellavan.SQLA.Sit.Snapshot.Common.IDisposableConsumer<global::Ellavan.SQLA.Sit.ObjectModel.ExternalLanguage> consumer = this.Writer.GetExternalLanguageConsumer();
        return consumer;
    }

    protected override global::Ellavan.SQLA.Sit.ObjectModel.ExternalLanguage ReadObject(global::System.Data.IDataReader reader) {
        global::Ellavan.SQLA.Sit.ObjectModel.ExternalLanguage language = new global::Ellavan.SQLA.Sit.ObjectModel.ExternalLanguage();
        global::SecurityLoader.LoadDatabaseObject(language, global::FormatStrings.alm(1048348585), global::FormatStrings.alm(1048348546), reader, this.DbObject.MajorId);
        language.Path = global::SecurityLoader.JoinPrefixedParts(this.DbObject.Name, new string[]{global::FormatStrings.alm(1048348531), language.Name});
        return language;
    }
}

internal static class CancellationTokens {
    public static global::Ellavan.Common.SitLib.Utils.ICancellationToken ToSitCancellationToken(global::Ellavan.Common.Sit.Cancellation.CancellationToken token) {
        global::Ellavan.Common.SitLib.Utils.ICancellationToken adapter = new global::CancellationTokenAdapter(token);
        return adapter;
    }
}
