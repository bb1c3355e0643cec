// Written from its callers (141, 120, 122, 171): the file data sets of Ellavan.Spa.Common.Data,
// missing from the tree. Each record is stored as a 4-byte length and the serializer's bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
    /// <summary>One data set file, read and written through one stream. Its position is a byte offset.</summary>
    public class FileDataSet<T> : INavigableDataSet<T, long>, IFileDataSetWriter<T>
    {
        private readonly IObjectSerializer<T> serializer;
        private readonly Encoding encoding;
        private FileStream stream;
        private readonly string fileName;

        public FileDataSet(string fileName, FileMode mode, IObjectSerializer<T> serializer, Encoding encoding, bool autoFlush)
        {
            this.fileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            this.encoding = encoding ?? new UTF8Encoding(false);
            AutoFlush = autoFlush;
            var folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (mode != FileMode.Open && !string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            stream = new FileStream(fileName, mode, mode == FileMode.Open ? FileAccess.Read : FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
        }

        public bool AutoFlush { get; set; }

        public bool IsEof() => Stream.Position >= Stream.Length;

        public T GetNextRecord()
        {
            var header = ReadExactly(4);
            var length = BitConverter.ToInt32(header, 0);
            if (length < 0 || length > Stream.Length - Stream.Position)
                throw new SerializationException("Damaged record in data set '" + fileName + "'.");
            using (var record = new MemoryStream(ReadExactly(length)))
                return serializer.Deserialize(record, encoding);
        }

        /// <summary>Writes the record at the position and cuts the file after it.</summary>
        public void AppendRecord(T record)
        {
            byte[] bytes;
            using (var buffer = new MemoryStream())
            {
                serializer.Serialize(buffer, encoding, record);
                bytes = buffer.ToArray();
            }
            Stream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
            Stream.Write(bytes, 0, bytes.Length);
            Stream.SetLength(Stream.Position);
            if (AutoFlush)
                Flush();
        }

        public void Flush() => Stream.Flush(true);

        public long GetPosition() => Stream.Position;

        public void SetPosition(long position)
        {
            if (position < 0 || position > Stream.Length)
                throw new ArgumentOutOfRangeException(nameof(position));
            Stream.Position = position;
        }

        public void MoveToBegin() => Stream.Position = 0;

        public void MoveToEnd() => Stream.Position = Stream.Length;

        public string GetFileName() => stream == null ? null : fileName;

        public string Close()
        {
            if (stream == null)
                return null;
            stream.Dispose();
            stream = null;
            return fileName;
        }

        public void Dispose() => Close();

        private FileStream Stream => stream ?? throw new ObjectDisposedException(fileName);

        private byte[] ReadExactly(int count)
        {
            var result = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = Stream.Read(result, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException("Unexpected end of data set '" + fileName + "'.");
                read += n;
            }
            return result;
        }
    }

    /// <summary>Opens FileDataSet files with one serializer.</summary>
    public class DefaultDataSetFactory<T> : IDataSetFactory<T>
    {
        private readonly IObjectSerializer<T> serializer;
        private readonly Encoding encoding;

        public DefaultDataSetFactory(IObjectSerializer<T> serializer, Encoding encoding)
        {
            this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            this.encoding = encoding;
        }

        public INavigableDataSet<T, long> Open(string fileName, FileMode mode, DataSetTraits traits)
        {
            return new FileDataSet<T>(fileName, mode, serializer, encoding, (traits & DataSetTraits.AutoFlush) != 0);
        }
    }

    /// <summary>The data set of one file, opened through a data set factory.</summary>
    public class FileDataSetAccessor<T> : IFileDataSetAccessor<T>
    {
        private readonly IDataSetFactory<T> factory;
        private readonly DataSetTraits traits;

        public FileDataSetAccessor(string fileName, IDataSetFactory<T> factory, DataSetTraits traits)
        {
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
            this.traits = traits;
        }

        public string FileName { get; }

        public bool IsExists() => File.Exists(FileName);

        public bool Exists => IsExists();

        public IDataSetReader<T> OpenReader() => OpenNavigableReader();

        public INavigableDataSetReader<T, long> OpenNavigableReader() => factory.Open(FileName, FileMode.Open, traits);

        public INavigableDataSet<T, long> OpenOrCreateNavigable() => factory.Open(FileName, FileMode.OpenOrCreate, traits);

        public IFileDataSetWriter<T> CreateFile()
        {
            var dataSet = factory.Open(FileName, FileMode.Create, traits);
            return dataSet as IFileDataSetWriter<T> ?? throw new NotSupportedException(dataSet.GetType().Name + " is not a file data set writer.");
        }

        public void Delete()
        {
            if (File.Exists(FileName))
                File.Delete(FileName);
        }
    }

    /// <summary>Hands out the accessors of data set files; records are kept with the DataContract serializer unless told otherwise.</summary>
    public class DataSetAccessorFactory
    {
        private readonly Encoding encoding;

        public DataSetAccessorFactory()
            : this(new UTF8Encoding(false))
        {
        }

        public DataSetAccessorFactory(Encoding encoding)
        {
            this.encoding = encoding;
        }

        /// <summary>version: that of the data sets' format (120 ReportDataManager, CacheDataManager).</summary>
        public DataSetAccessorFactory(Version version, Encoding encoding)
            : this(encoding)
        {
            Version = version;
        }

        public Version Version { get; }

        public IDataSetFactory<T> GetDefaultDataSetFactory<T>(IObjectSerializer<T> serializer)
        {
            return new DefaultDataSetFactory<T>(serializer, encoding);
        }

        /// <summary>With autoFlush every appended record reaches the file at once.</summary>
        public IFileDataSetAccessor<T> GetDataSet<T>(string fileName, bool autoFlush)
        {
            return GetDataSet(fileName, GetDefaultDataSetFactory(new DataContractObjectSerializer<T>()), autoFlush ? DataSetTraits.AutoFlush : DataSetTraits.None);
        }

        public IFileDataSetAccessor<T> GetDataSet<T>(string fileName, IDataSetFactory<T> factory, DataSetTraits traits)
        {
            return new FileDataSetAccessor<T>(fileName, factory, traits);
        }
    }

    /// <summary>Records as DataContract XML.</summary>
    public class DataContractObjectSerializer<T> : IObjectSerializer<T>
    {
        private readonly DataContractSerializer serializer = new DataContractSerializer(typeof(T));

        public void Serialize(Stream stream, Encoding encoding, T instance)
        {
            using (var writer = System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings { Encoding = encoding, CloseOutput = false }))
                serializer.WriteObject(writer, instance);
        }

        public T Deserialize(Stream stream, Encoding encoding)
        {
            using (var reader = System.Xml.XmlReader.Create(new StreamReader(stream, encoding), new System.Xml.XmlReaderSettings { CloseInput = false }))
                return (T)serializer.ReadObject(reader);
        }
    }

    /// <summary>Objects as DataContract JSON.</summary>
    public class JsonObjectSerializer<T> : IObjectSerializer<T>
    {
        private readonly DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T),
            new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = false });

        public void Serialize(Stream stream, Encoding encoding, T instance)
        {
            using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, encoding ?? Encoding.UTF8, false))
                serializer.WriteObject(writer, instance);
        }

        public T Deserialize(Stream stream, Encoding encoding)
        {
            return (T)serializer.ReadObject(stream);
        }
    }
}
