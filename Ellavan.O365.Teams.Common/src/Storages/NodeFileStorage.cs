using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils;

namespace Ellavan.O365.Teams.Common.Storages
{
    /// <summary>
    /// Обеспечивает хранение данных в файлах Config node с сохранением даты создания в имени
    /// </summary>
    /// <remarks>
    ///
    /// Порядок работы:
    /// - NodeFileStorage используется как перечислитель для чтения данных из файла - в этом случае дата создания передается параметром
    /// - Для множества данных - оно записывается в файл и затем перечитывается перечислителем.
    ///
    /// При чтении в случае обнаружения проблем выставляется свойство HasBroken - его необходимо проверить сразу после вычитывания файла.
    /// 
    /// В случаае ошибки записи в файл невозможно прочитать его как при записи, так и при возникновении исключения записи нет возможности гарантировать сохранение информации на диске.
    /// 
    /// </remarks>
    public class NodeFileStorage : INodeStorage
    {
        /// <summary>
        /// Расширение файла, в котором хранятся данные
        /// </summary>
        internal const string StorageExtension = ".changes";

        /// <summary>
        /// Сериализатор данных в формат и обартно
        /// </summary>
        private readonly INodeSerializer serializer;

        /// <summary>
        /// Поток с данными
        /// </summary>
        private readonly Stream storageStream;

        /// <summary>
        /// Дата создания данных
        /// </summary>
        private readonly DateTime creationDate;

        /// <summary>
        /// Имя файла
        /// </summary>
        private readonly string storageFilePath;

        /// <summary>
        /// Признак возникновения проблемы при работе с хранилищем
        /// </summary>
        private bool hasBroken;

        /// <summary>
        /// Инициализирует новый объект и создает хранилище
        /// </summary>
        /// <param name="storagesDirectory">Каталог хранения</param>
        /// <param name="nodes">Данные для записи в хранилище</param>
        /// <param name="serializer">Объект сериализации</param>
        /// <exception cref="ArgumentNullException">Имя каталога не заполнено, множество нод не указано, либо сам объект не указан</exception>
        /// <exception cref="ArgumentException">Каталог указан неверно</exception>
        /// <exception cref="IOException">При создании файла произошла ошибка</exception>
        /// <exception cref="UnauthorizedAccessException">Недостаточно прав для совершения операции над объектом</exception>
        /// <exception cref="SystemException">Системная ошибка - например, заполнен диск</exception>
        public NodeFileStorage(string storagesDirectory, IEnumerable<IACNode> nodes, INodeSerializer serializer) : this(DateTime.Now, serializer)
        {
            // Установка имени файла с даиой по-умолчанию
            storageFilePath = CreateStorageFileName(CreationDate, storagesDirectory);

            // Создание файла хранения данных
            var file = File.Open(FilePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
            storageStream = file;

            // Записыввем данные
            WriteNodes(nodes);
            // Flushing to disk forces the data out of OS buffers before the constructor returns; a
            // failure here leaves the file open and partly written.
            file.Flush(true);
        }

        /// <summary>
        /// Инициализирует новый объект и открывает файл
        /// </summary>
        /// <param name="storageFileName">Имя файла</param>
        /// <param name="creationDate">Дата создания</param>
        /// <param name="serializer">Объект сериализации</param>
        /// <exception cref="ArgumentNullException">Имя файла не указано, либо дата неверна, либо сам объект не указан <paramref name="serializer"/></exception>
        /// <exception cref="ArgumentException">Ошибка формата имени файла (неверное расширение)</exception>
        /// <exception cref="FileNotFoundException">Файл не найден</exception>
        /// <exception cref="UnauthorizedAccessException">Недостаточно прав для совершения операции</exception>
        /// <exception cref="IOException">Системная ошибка ввода-вывода</exception>
        /// <exception cref="SystemException">Системная ошибка при работе с фалом</exception>
        public NodeFileStorage(string storageFileName, DateTime creationDate, INodeSerializer serializer) : this(creationDate, serializer)
        {
            // Инициализация каталога, имени файла
            storageFilePath = storageFileName;

            // Read-only and unshared, so the file cannot be changed or deleted while this storage
            // is open.
            storageStream = File.Open(storageFileName, FileMode.Open, FileAccess.Read, FileShare.None);
        }

        /// <summary>
        /// Opens an existing storage file; its creation date is read back from the file name.
        /// </summary>
        public NodeFileStorage(string storageFileName, INodeSerializer serializer) : this(storageFileName, ParseCreationFileDate(storageFileName), serializer)
        {
        }

        /// <summary>
        /// Инициализация ноды для теста
        /// </summary>
        /// <param name="stream">Тестовый поток</param>
        /// <param name="serializer">Тестовый сериализатор</param>
        /// <param name="storage">Сохраненное множество</param>
        /// <exception cref="ArgumentNullException">stream is null </exception>
        internal NodeFileStorage(Stream stream, INodeSerializer serializer, IReadOnlyCollection<IACNode> storage) :
            this(DateTime.Now, serializer)
        {
            storageStream = stream;
            // Write only; the stream position is not reset here, the enumerator seeks to the start
            // itself.
            WriteNodes(storage);
        }

        /// <summary>
        /// Объект создания потоков для работы с хранилищем
        /// </summary>        
        private NodeFileStorage(DateTime date, INodeSerializer serializer)
        {
            creationDate = date;
            this.serializer = serializer;
        }

        /// <summary>
        /// Объект кодировки
        /// </summary>
        internal static readonly Encoding BaseEncoding = Encoding.UTF8;

        /// <summary>
        /// Перенос между записями данных в файле
        /// </summary>
        internal static readonly byte[] NewLineBytes = BaseEncoding.GetBytes(Environment.NewLine);

        /// <summary>
        /// Дата создания данных
        /// </summary>
        public DateTime CreationDate => creationDate;

        /// <summary>
        /// Имя файла с данными
        /// </summary>        
        internal string FilePath => storageFilePath;

        /// <summary>
        /// Возвращает признак корректности файла
        /// </summary>
        internal bool HasBroken => hasBroken;

        /// <summary>
        /// Устанаваливает признак, что хранилище сломано
        /// </summary>
        /// <param name="brokenStatus">Признак ошибки работы с хранилищем</param>
        private void SetHasBroken(bool brokenStatus)
        {
            hasBroken = brokenStatus;
        }

        /// <summary>
        /// Закрывает хранилище и освобождает файл
        /// </summary>        
        public void Dispose()
        {
            // Лочим доступ к хранилищу потока на время операции закрытия файла
            lock (storageStream)
            {
                // Close and Dispose failures are logged and mark the storage broken instead of
                // propagating.
                try
                {
                    storageStream.Close();
                    storageStream.Dispose();
                }
                catch (SystemException e)
                {
                    SetHasBroken(true);
                    Logger.Error("Failed to close the file " + FilePath + " or unzip it", e);
                }
            }
        }

        /// <summary>
        /// Перечислитель данных из хранилища
        /// </summary>
        /// <returns>Перечислитель</returns>
        public IEnumerator<IACNode> GetEnumerator()
        {
            return new NodeStreamEnumerator(this);
        }

        /// <summary>
        /// Перечислитель данных из хранилища
        /// </summary>
        /// <returns>Перечислитель</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Создает полное имя файла хранилища по-умолчанию
        /// </summary>
        internal static string CreateStorageFileName(DateTime date, string usingDirectory)
        {
            // Together with ParseCreationFileDate this round-trips the date; hours use the 24-hour
            // format.
            string fileBaseName = date.ToString("yyyy_MM_dd-HH_mm_ss_fff", CultureInfo.InvariantCulture) + StorageExtension;
            return Path.Combine(usingDirectory, fileBaseName);
        }

        /// <summary>
        /// Парсит полученную строку с датой
        /// </summary>
        /// <param name="path">Строка с датой содания</param>
        /// <returns>Дата создания</returns>
        private static DateTime ParseCreationFileDate(string path)
        {
            // Throws FormatException for any file name not produced by CreateStorageFileName.
            return DateTime.ParseExact(Path.GetFileNameWithoutExtension(path), "yyyy_MM_dd-HH_mm_ss_fff",
                CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Записывает множество в файл
        /// </summary>        
        /// <param name="forWrite">Данные для записи в файл</param>        
        /// <exception cref="ObjectDisposedException">Невозможно записать в файл - поток уже закрыт</exception>
        /// <exception cref="UnauthorizedAccessException">Недостаточно прав для записи в файл</exception>
        /// <exception cref="IOException">Системная ошибка ввода вывода</exception>
        /// <exception cref="SystemException">Системная ошибка при записи</exception>
        private void WriteNodes(IEnumerable<IACNode> forWrite)
        {
            // Перебираем все ноды и записываем их в поток - каждую следующую ноду с новой строки.
            foreach (IACNode node in forWrite)
            {
                byte[] serializedNode = serializer.Serialize(node);
                storageStream.Write(serializedNode, 0, serializedNode.Length);
                storageStream.Write(NewLineBytes, 0, NewLineBytes.Length);
            }
        }

        /// <summary>
        /// Перечислитель файла с данными
        /// </summary>
        internal class NodeStreamEnumerator : IEnumerator<IACNode>
        {
            /// <summary>
            /// Объект формата файла
            /// </summary>
            private readonly NodeFileStorage source;

            /// <summary>
            /// Значение текущее значение ноды
            /// </summary>
            private IACNode currentNode;

            /// <summary>
            /// Поток для чтения с начала файла
            /// </summary>
            private readonly StreamReader fileStream;

            /// <summary>
            /// Инициализирует новый перечислитель
            /// </summary>
            /// <param name="file">Объект файла хранения</param>
            /// <exception cref="ArgumentNullException">Не указан параметр источника</exception>
            /// <exception cref="ObjectDisposedException">Поток из файла закрыт</exception>
            /// <exception cref="FileNotFoundException">Файл не найден</exception>
            /// <exception cref="UnauthorizedAccessException">Недостаточно прав для чтения файла</exception>
            /// <exception cref="SystemException">Системная ошибка при чтении файла</exception>
            public NodeStreamEnumerator(NodeFileStorage file)
            {
                // Lock stream to single enumerator
                lock (file.storageStream)
                {
                    // Every new enumerator rewinds the shared stream, so two enumerators used
                    // together disturb each other's position.
                    file.storageStream.Seek(0, SeekOrigin.Begin);
                    // The reader buffers ahead of the stream, so its position no longer matches
                    // the underlying stream once read.
                    fileStream = new StreamReader(file.storageStream, BaseEncoding);
                }

                source = file;
            }

            /// <summary>
            /// Возвращает текущее значение в перечислителе
            /// </summary>
            public IACNode Current => currentNode;

            /// <summary>
            /// Устанавливает текущее значение перечислителя
            /// </summary>
            /// <param name="value"></param>
            private void SetCurrent(IACNode value)
            {
                currentNode = value;
            }

            object IEnumerator.Current => Current;

            /// <summary>
            /// Освобождает ресурсы перечислителя
            /// </summary>
            /// <remarks>Не имеет смысла, так как освобождение ресурсов выполняет сам файл</remarks>            
            public void Dispose()
            {
            }

            /// <summary>
            /// Перемещает указатель на следующий эелемент
            /// </summary>
            /// <returns>Результат перемещения - true - перемещение выполнено, false - достигнут конец файла</returns>
            /// <exception cref="InvalidOperationException">Невозможно сериализовать данные</exception>
            /// <exception cref="TeamsCollectorException">Ошибка чтения данных из файла</exception>
            /// <exception cref="ObjectDisposedException">Поток чтения закрыт</exception>            
            /// <exception cref="IOException">During read from file it's detected an error</exception>
            /// <exception cref="SystemException">Неизвестная ошибка при чтении файла</exception>
            public bool MoveNext()
            {
                // Lock stream to single enumerator
                lock (fileStream.BaseStream)
                {
                    string entry;
                    try
                    {
                        // ReadLine returns null at the end of the stream.
                        entry = fileStream.ReadLine();
                    }
                    catch (IOException e)
                    {
                        source.SetHasBroken(true);
                        throw new TeamsCollectorException("IO error when read file " + source.FilePath, e);
                    }

                    // An empty line also ends the enumeration, so data after a blank line is never
                    // read.
                    if (!string.IsNullOrEmpty(entry))
                    {
                        byte[] serializedData = BaseEncoding.GetBytes(entry);
                        try
                        {
                            SetCurrent(source.serializer.Deserialize(serializedData));
                            // A null from the serializer ends the enumeration as well.
                            return Current != null;
                        }
                        catch (Exception e)
                        {
                            // Any deserialization error marks the storage broken before throwing,
                            // so callers must check HasBroken after reading.
                            source.SetHasBroken(true);
                            Logging.Logger.Debug("Was read a following string " + entry);
                            throw new TeamsCollectorException("Deserialization error from file " + source.FilePath, e);
                        }
                    }

                    SetCurrent(null);
                    return Current != null;
                }
            }

            /// <summary>
            /// Сбрасывает текущее значение перечислителя
            /// </summary>            
            public void Reset()
            {
                // Only clears the current node; it does not rewind the file, so enumeration
                // continues from the current position.
                SetCurrent(null);
            }
        }
    }
}
