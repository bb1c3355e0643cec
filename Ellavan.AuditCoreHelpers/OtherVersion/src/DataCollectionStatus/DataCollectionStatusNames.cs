using System;

namespace Ellavan.AuditCoreHelpers.DataCollectionStatus
{
    public class DataCollectionStatusNames
    {
        /// <summary>
        /// Разделитель элементов пути
        /// </summary>
        public static readonly char Splitter = '\\';

        /// <summary>
        /// Корневой каталог статусов
        /// </summary>
        public static readonly string DataCollectionStatusRoot = Splitter+ "Config" + Splitter + "System";

        /// <summary>
        /// Шаблон пути к узлу хранения статусов субсистемы наблюдения
        /// </summary>
        public static readonly string SubsystemNodeFormat = DataCollectionStatusRoot + Splitter + "{" + 0 + "}"+ Splitter + "{" + 1 + "}";

        /// <summary>
        /// Статусы отдельных элементов
        /// </summary>
        public static readonly string ItemStatusesNode = "ItemStatuses";

        /// <summary>
        /// Атрибут статуса сбора данных в узле субсистемы
        /// </summary>
        public static readonly string SubsystemStateAttribute = "StateSubsystem";
        /// <summary>
        /// Атрибут описания в узле субсистемы
        /// </summary>
        public static readonly string SubsystemDescriptionAttribute = "DescriptionSubsystem";
        /// <summary>
        /// Атрибут метки времени в узле субсистемы
        /// </summary>
        public static readonly string SubsystemStatusDateTimeAttribute = "DateTime";
    }
}
