using System.ServiceProcess;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;

public sealed class DataClassificationServices
{
    IConfigurationSubscription configurationSubscription;
    IDataDiscoveryConfigurationReader dataDiscoveryConfigurationReader;
    IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> dataClassificationCoreSettingsReader;
    IDataClassificationSettingsReader<SitSessionStatusConfiguration> dataClassificationSitSessionSettingsReader;
    IDataClassificationSettingsWriter<SitSessionStatusConfiguration> dataClassificationSitSessionSettingsReaderWriter;
    IDataClassificationStatusReader dataClassificationStatusReader;
    IDataClassificationStatusWriter dataClassificationStatusWriter;
    IDdcSupportedMonitoringPlanItemTypes ddcSupportedMonitoringPlanItemTypes;
    IMonitoringPlanItemEqualityComparerFactory monitoringPlanItemEqualityComparerFactory;
    IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder;
    IDataDiscoveryTableNamesAccessor dataDiscoveryTableNamesAccessor;
    IDataDiscoveryDataSourceSupportedProperties dataDiscoveryDataSourceSupportedProperties;
    IDataRecordConvertor dataRecordConvertor;
    IDataFolderClassificationsReader dataFolderClassificationsReader;
    IObjectsCountByClasses objectsCountByClasses;
    IObjectsCountByClassesDataWriter objectsCountByClassesDataWriter;
    IDataClassificationSettingsReader<DataClassificationVersion> dataClassificationSettingsVersionReader;
    IDataClassificationSettingsWriter<DataClassificationVersion> dataClassificationSettingsVersionWriter;
    ILogWriter logWriter;
    IDataClassificationWriter dataClassificationWriter;
    IDataClassificationDataReader dataClassificationDataReader;
    DataDiscoveryConfiguration dataDiscoveryConfiguration;
    IDiscoveryScanWriter discoveryScanWriter;
    IDataObjectsRequirementsDescriptor dataObjectsRequirementsDescriptor;
    IDataClassificationEventsObserver dataClassificationObserver;
    IDataClassificationSettingsEventsObserver dataClassificationSettingsObserver;
    
    public IConfigurationSubscription GetSubscription()
    {
        return this.configurationSubscription;
    }
    public void SetSubscription(IConfigurationSubscription value)
    {
        this.configurationSubscription = value;
    }
    public IDataDiscoveryConfigurationReader GetDiscoveryConfigurationReader()
    {
        return this.dataDiscoveryConfigurationReader;
    }
    public void SetDiscoveryConfigurationReader(IDataDiscoveryConfigurationReader value)
    {
        this.dataDiscoveryConfigurationReader = value;
    }
    public IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> GetDiscoveryCoreSettingsReader()
    {
        return this.dataClassificationCoreSettingsReader;
    }
    public void SetDiscoveryCoreSettingsReader(IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> value)
    {
        this.dataClassificationCoreSettingsReader = value;
    }
    public IDataClassificationSettingsReader<SitSessionStatusConfiguration> GetSitSessionStatusReader()
    {
        return this.dataClassificationSitSessionSettingsReader;
    }
    public void SetSitSessionStatusReader(IDataClassificationSettingsReader<SitSessionStatusConfiguration> value)
    {
        this.dataClassificationSitSessionSettingsReader = value;
    }
    public IDataClassificationSettingsWriter<SitSessionStatusConfiguration> GetSitSessionStatusWriter()
    {
        return this.dataClassificationSitSessionSettingsReaderWriter;
    }
    public void SetSitSessionStatusWriter(IDataClassificationSettingsWriter<SitSessionStatusConfiguration> value)
    {
        this.dataClassificationSitSessionSettingsReaderWriter = value;
    }
    public IDataClassificationStatusReader GetStatusReader()
    {
        return this.dataClassificationStatusReader;
    }
    public void SetStatusReader(IDataClassificationStatusReader value)
    {
        this.dataClassificationStatusReader = value;
    }
    public IDataClassificationStatusWriter GetStatusWriter()
    {
        return this.dataClassificationStatusWriter;
    }
    public void SetStatusWriter(IDataClassificationStatusWriter value)
    {
        this.dataClassificationStatusWriter = value;
    }
    public IDdcSupportedMonitoringPlanItemTypes GetSupportedPlanItemTypes()
    {
        return this.ddcSupportedMonitoringPlanItemTypes;
    }
    public void SetSupportedPlanItemTypes(IDdcSupportedMonitoringPlanItemTypes value)
    {
        this.ddcSupportedMonitoringPlanItemTypes = value;
    }
    public IMonitoringPlanItemEqualityComparerFactory GetPlanItemComparerFactory()
    {
        return this.monitoringPlanItemEqualityComparerFactory;
    }
    public void SetPlanItemComparerFactory(IMonitoringPlanItemEqualityComparerFactory value)
    {
        this.monitoringPlanItemEqualityComparerFactory = value;
    }
    public IDcObjectTypesQueryBuilder GetObjectTypesQueryBuilder()
    {
        return this.dcObjectTypesQueryBuilder;
    }
    public void SetObjectTypesQueryBuilder(IDcObjectTypesQueryBuilder value)
    {
        this.dcObjectTypesQueryBuilder = value;
    }
    public IDataDiscoveryTableNamesAccessor GetTableNamesAccessor()
    {
        return this.dataDiscoveryTableNamesAccessor;
    }
    public void SetTableNamesAccessor(IDataDiscoveryTableNamesAccessor value)
    {
        this.dataDiscoveryTableNamesAccessor = value;
    }
    public IDataDiscoveryDataSourceSupportedProperties GetDataSourceSupportedProperties()
    {
        return this.dataDiscoveryDataSourceSupportedProperties;
    }
    public void SetDataSourceSupportedProperties(IDataDiscoveryDataSourceSupportedProperties value)
    {
        this.dataDiscoveryDataSourceSupportedProperties = value;
    }
    public IDataRecordConvertor GetDataRecordConvertor()
    {
        return this.dataRecordConvertor;
    }
    public void SetDataRecordConvertor(IDataRecordConvertor value)
    {
        this.dataRecordConvertor = value;
    }
    public IDataFolderClassificationsReader GetFolderClassificationsReader()
    {
        return this.dataFolderClassificationsReader;
    }
    public void SetFolderClassificationsReader(IDataFolderClassificationsReader value)
    {
        this.dataFolderClassificationsReader = value;
    }
    public IObjectsCountByClasses GetObjectsCountByClasses()
    {
        return this.objectsCountByClasses;
    }
    public void SetObjectsCountByClasses(IObjectsCountByClasses value)
    {
        this.objectsCountByClasses = value;
    }
    public IObjectsCountByClassesDataWriter GetObjectsCountDataWriter()
    {
        return this.objectsCountByClassesDataWriter;
    }
    public void SetObjectsCountDataWriter(IObjectsCountByClassesDataWriter value)
    {
        this.objectsCountByClassesDataWriter = value;
    }
    public IDataClassificationSettingsReader<DataClassificationVersion> GetVersionReader()
    {
        return this.dataClassificationSettingsVersionReader;
    }
    public void SetVersionReader(IDataClassificationSettingsReader<DataClassificationVersion> value)
    {
        this.dataClassificationSettingsVersionReader = value;
    }
    public IDataClassificationSettingsWriter<DataClassificationVersion> GetVersionWriter()
    {
        return this.dataClassificationSettingsVersionWriter;
    }
    public void SetVersionWriter(IDataClassificationSettingsWriter<DataClassificationVersion> value)
    {
        this.dataClassificationSettingsVersionWriter = value;
    }
    public ILogWriter GetLogWriter()
    {
        return this.logWriter;
    }
    public void SetLogWriter(ILogWriter value)
    {
        this.logWriter = value;
    }
    public IDataClassificationWriter GetDataClassificationWriter()
    {
        return this.dataClassificationWriter;
    }
    public void SetDataClassificationWriter(IDataClassificationWriter value)
    {
        this.dataClassificationWriter = value;
    }
    public IDataClassificationDataReader GetDataClassificationReader()
    {
        return this.dataClassificationDataReader;
    }
    public void SetDataClassificationReader(IDataClassificationDataReader value)
    {
        this.dataClassificationDataReader = value;
    }
    public DataDiscoveryConfiguration GetDiscoveryConfiguration()
    {return this.dataDiscoveryConfiguration;
    }
    public void SetDiscoveryConfiguration(DataDiscoveryConfiguration value)
    {
        this.dataDiscoveryConfiguration = value;
    }
    public IDiscoveryScanWriter GetDiscoveryScanWriter()
    {
        return this.discoveryScanWriter;
    }
    public void SetDiscoveryScanWriter(IDiscoveryScanWriter value)
    {
        this.discoveryScanWriter = value;
    }
    public IDataObjectsRequirementsDescriptor GetRequirementsDescriptor()
    {
        return this.dataObjectsRequirementsDescriptor;
    }
    public void SetRequirementsDescriptor(IDataObjectsRequirementsDescriptor value)
    {
        this.dataObjectsRequirementsDescriptor = value;
    }
    public IDataClassificationEventsObserver GetEventsObserver()
    {
        return this.dataClassificationObserver;
    }
    public void SetEventsObserver(IDataClassificationEventsObserver value)
    {
        this.dataClassificationObserver = value;
    }
    public IDataClassificationSettingsEventsObserver GetSettingsEventsObserver()
    {
        return this.dataClassificationSettingsObserver;
    }
    public void SetSettingsEventsObserver(IDataClassificationSettingsEventsObserver value)
    {
        this.dataClassificationSettingsObserver = value;
    }
}
