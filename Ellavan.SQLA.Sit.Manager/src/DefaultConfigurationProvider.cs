/*
 * Holds a single, eagerly built set of default settings and hands it out through the
 * IConfigurationDefaults properties. The private constructor runs once, during static
 * initialization, and fills every readonly field with hard-coded values: container, item, database
 * and common configuration objects, plus service entries in three scopes (common, container,
 * item). Each scope has one root entry stored as a key/value pair and a dictionary of further
 * entries, all keyed by ServiceKeys.ef results. Nothing is rebuilt or reassigned after
 * construction; each property returns its field as it stands, so every caller of GetInstance reads
 * the same values.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Collect;
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.CpuThrottling;
using Ellavan.Common.Sit.Database.Configuration;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.SQLA.Sit.Configuration;

/// <summary>
/// Default configurations.
/// </summary>
sealed class DefaultConfigurationProvider : IConfigurationDefaults
{
	/// <summary>
	/// Set once in the constructor; like the other fields here, readonly allows assignment only
	/// there, so this class offers no way to swap a default out later.
	/// </summary>
	readonly ContainerConfiguration containerConfiguration;
	readonly ItemConfiguration itemConfiguration;
	readonly DatabaseConfiguration databaseConfiguration;
	readonly CommonConfiguration commonConfiguration;
	/// <summary>
	/// Root entries are single key/value pairs rather than dictionary items; all three are built
	/// with the same settings and differ only in the number passed to ServiceKeys.ef.
	/// </summary>
	readonly KeyValuePair<string, ServiceConfigurationExtended> commonRootServicesConfiguration;
	readonly KeyValuePair<string, ServiceConfigurationExtended> containerRootServicesConfiguration;
	readonly KeyValuePair<string, ServiceConfigurationExtended> itemRootServicesConfiguration;
	/// <summary>
	/// Declared as IReadOnlyDictionary although a Dictionary is stored, so code that gets it
	/// through the property sees no Add or indexer setter on this type.
	/// </summary>
	readonly IReadOnlyDictionary<string, ServiceConfigurationExtended> commonServicesConfiguration;
	readonly IReadOnlyDictionary<string, ServiceConfigurationExtended> containerServicesConfiguration;
	readonly IReadOnlyDictionary<string, ServiceConfigurationExtended> itemServicesConfiguration;

	/// <summary>
	/// A static field initializer, so the runtime builds the instance at most once, and
	/// thread-safely, before the field is first read; if the constructor throws, for example on a
	/// duplicate dictionary key, the type fails with TypeInitializationException and every later
	/// use of it throws as well.
	/// </summary>
	static readonly DefaultConfigurationProvider instance = new DefaultConfigurationProvider();
	/// <summary>
	/// Get default instance.
	/// </summary>
	public static DefaultConfigurationProvider GetInstance()
	{
		// Returns the same object on every call; no lazy creation or locking is needed, because
		// the runtime guarantees the static field is initialized before it is read.
		return instance;
	}

	/// <summary>
	/// Private, so GetInstance is the only way to reach an instance. The order of the assignments
	/// below does not matter: no step reads a field set by another.
	/// </summary>
	private DefaultConfigurationProvider()
	{
		// The nested initializers in the item configuration below (ConnectInfo = { ... } and the
		// others) assign properties on objects that the CollectConfiguration constructor must
		// already have created; they do not create new ones, so a null member there would throw
		// NullReferenceException here. SnaphotType combines SecCollector and Engine with a bitwise
		// OR, and CleanSnapshotCollectorConfiguration is passed as a separate second argument.
		this.containerConfiguration = new ContainerConfiguration(120,
			TimeSpan.FromDays(3),
			TimeSpan.FromDays(3));
		// The fully qualified name picks the SQLA CollectConfiguration, because
		// Ellavan.Common.Sit.Collect is imported too and could otherwise make the type name
		// ambiguous.
		this.itemConfiguration = new ItemConfiguration( new Ellavan.SQLA.Sit.Configuration.CollectConfiguration
		{
			ConnectInfo =
			{
				DeadlockRetryCount = 3,
				DeadlockRetryTimeout = 10000
			},
			DebugConfiguration =
			{
				SnaphotType = SnaphotType.SecCollector | SnaphotType.Engine
			},
			SitConfiguration =
			{
				ThreadsCount = 3
			},
			MembershipConfiguration =
			{
				RetryCount = 0,
				RetryTimeout = 10000,
				MaxThreads = 10,
				PageSize = 200
			}
		}, new CleanSnapshotCollectorConfiguration(3, 3));

		// BulkImportSettings repeats the pair 104857600 and 5000 twice before its last three
		// numbers. UploadConfiguration ends with default(LockStatus), the zero or all-default
		// value of that type. The ItemKey list starts empty, and the two
		// DeadlockRetryConfiguration arguments at the end are built separately with equal values,
		// five and one second, so either can be changed alone.
		this.databaseConfiguration = new DatabaseConfiguration(
			new BulkImportSettings(104857600,
				5000,
				104857600,
				5000,
				50000, 50000,
				5000),
			new UploadConfiguration(5, null,
				100000, 10,
				2,
				1073741823,
				600,
				86400,
				TimeSpan.FromHours(1),
				default(LockStatus)),
			new List<ItemKey>(),
			new ConnectionConfiguration(false,
				false,
				null,
				null,
				null,
				null,
				-1),
		new DeadlockRetryConfiguration(5,
				TimeSpan.FromSeconds(1)),
			   new DeadlockRetryConfiguration(5,
				TimeSpan.FromSeconds(1)));
		// A fresh CpuThrottlingSettings is built inline with CpuThrottlingMode.None and 50, beside
		// 4 as the first CommonConfiguration argument.
		this.commonConfiguration = new CommonConfiguration(4,
			new CpuThrottlingSettings(CpuThrottlingMode.None, 50));

		// All three root entries use the same settings: true, ThreadPolicy.CreateNew,
		// NoScheduleOptions(false), NoRetryOptions.Instance in both retry slots and
		// ErrorHandlingConfiguration(0); only the key differs, so a change to the root defaults
		// has to be repeated in each of them.
		this.commonRootServicesConfiguration = new KeyValuePair<string, ServiceConfigurationExtended>(
			ServiceKeys.ef(325065257),
			new ServiceConfigurationExtended(true, ThreadPolicy.CreateNew,
				(ScheduleOptions)new NoScheduleOptions(false),
				(RetryOptions)NoRetryOptions.Instance,
				(RetryOptions)NoRetryOptions.Instance,
				new ErrorHandlingConfiguration(0)));
		// Same settings as the common root entry above; only the ServiceKeys.ef argument differs.
		this.containerRootServicesConfiguration = new KeyValuePair<string, ServiceConfigurationExtended>(
			ServiceKeys.ef(325065225),
			new ServiceConfigurationExtended(true, ThreadPolicy.CreateNew,
				(ScheduleOptions)new NoScheduleOptions(false),
				(RetryOptions)NoRetryOptions.Instance, (RetryOptions)NoRetryOptions.Instance,
				new ErrorHandlingConfiguration(0)));
		// Third copy of the root settings, for the item scope; the casts to ScheduleOptions and
		// RetryOptions match the other entries.
		this.itemRootServicesConfiguration = new KeyValuePair<string, ServiceConfigurationExtended>(
			ServiceKeys.ef(325065324),
			new ServiceConfigurationExtended(true, ThreadPolicy.CreateNew,
				(ScheduleOptions)new NoScheduleOptions(false),
				(RetryOptions)NoRetryOptions.Instance, (RetryOptions)NoRetryOptions.Instance,
				new ErrorHandlingConfiguration(0)));

		// Seven common entries. The collection initializer calls Add for each pair, so two keys
		// that compare equal make Add throw ArgumentException during construction. Five use
		// ThreadPolicy.CreateNewIfFirst; 325065452 uses UseCurrent with no schedule or retry, and
		// 325065010 uses CreateNew with a four-hour schedule flagged false. In every periodic
		// entry with retries, interval times count stays below the schedule period: 30 s × 29 =
		// 14.5 min against 15 min, 5 min × 11 = 55 min against 1 h, 1 min × 4 = 4 min against 5
		// min, 15 min × 15 = 3 h 45 min against 4 h.
		this.commonServicesConfiguration = new Dictionary<string, ServiceConfigurationExtended>
		{
			{
				ServiceKeys.ef(325065294),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromSeconds(10), true),
					(RetryOptions)NoRetryOptions.Instance,
					(RetryOptions)NoRetryOptions.Instance,
					new ErrorHandlingConfiguration(91))
			},
			{
				ServiceKeys.ef(325065381),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromMinutes(15), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(30), 29),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(30), 29),
					new ErrorHandlingConfiguration(31))
			},
			{
				ServiceKeys.ef(325065352),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromHours(1), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(30), 19),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromMinutes(5), 11),
					new ErrorHandlingConfiguration(13))
			},
			{
				ServiceKeys.ef(325065452),
				new ServiceConfigurationExtended(true, ThreadPolicy.UseCurrent,
					(ScheduleOptions)new NoScheduleOptions(false),
					(RetryOptions)NoRetryOptions.Instance,
					(RetryOptions)NoRetryOptions.Instance,
					new ErrorHandlingConfiguration(0))
			},
			{
				ServiceKeys.ef(325065010),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNew,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromHours(4), false),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromMinutes(15), 15),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromMinutes(15), 15),
					new ErrorHandlingConfiguration(0))
			},
			{
				ServiceKeys.ef(325065004),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromMinutes(5), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromMinutes(1), 4),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromMinutes(1), 4),
					new ErrorHandlingConfiguration(16))
			},
			{
				ServiceKeys.ef(325064960),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromHours(4), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(1), 3),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(1), 3),
					new ErrorHandlingConfiguration(25))
			}
		};

		// Thirteen container entries, added the same way, so duplicate keys throw here too. Only
		// the first uses ThreadPolicy.CreateNew; the rest use CreateNewIfFirst. The last five are
		// identical apart from their keys: daily period, PereodicRetryOptions(4 h, 6) in both
		// retry slots and ErrorHandlingConfiguration(7); here 4 h × 6 = 24 h, exactly the one-day
		// period, unlike the common entries, where the product stays below it. The 325065191 entry
		// has different retry slots, 1 min × 60 and 15 min × 4, both sixty minutes in total.
		this.containerServicesConfiguration = new Dictionary<string, ServiceConfigurationExtended>
		{
			{
				ServiceKeys.ef(325065057),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNew,
					(ScheduleOptions)
					new DailyScheduleOptions(TimeSpan.FromDays(1),
						TimeSpan.FromHours(4),
						false),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(10), 12),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(10), 12),
					new ErrorHandlingConfiguration(0)
					)
			},
			{
				ServiceKeys.ef(325065054),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)new NoScheduleOptions(false),
					(RetryOptions)NoRetryOptions.Instance,
					(RetryOptions)NoRetryOptions.Instance,
					new ErrorHandlingConfiguration(0)
					)
			},
			{
				ServiceKeys.ef(325065121),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)new NoScheduleOptions(false),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(30), 10),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(30), 10),
					new ErrorHandlingConfiguration(11)
					)
			},
			{
				ServiceKeys.ef(325065089),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromMinutes(15), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(30), 29),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(30), 29),
					new ErrorHandlingConfiguration(11)
					)
			},
			{
				ServiceKeys.ef(325065191),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new DailyScheduleOptions(TimeSpan.FromDays(1),
						TimeSpan.FromHours(3),
						false),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromMinutes(1), 60),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromMinutes(15), 4),
					new ErrorHandlingConfiguration(5)
					)
			},
			{
				ServiceKeys.ef(325064755),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromHours(4), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromMinutes(15), 15),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromMinutes(15), 15),
					new ErrorHandlingConfiguration(17)
					)
			},
			{
				ServiceKeys.ef(325064732),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
					(RetryOptions)NoRetryOptions.Instance,
					(RetryOptions)NoRetryOptions.Instance,
					new ErrorHandlingConfiguration(0)
					)
			},
			{
				ServiceKeys.ef(325064823),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromMinutes(15), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromMinutes(1), 14),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromMinutes(1), 14),
					new ErrorHandlingConfiguration(16)
					)
			},
			{
				ServiceKeys.ef(325064812),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(4), 6),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(4), 6),
					new ErrorHandlingConfiguration(7)
					)
			},
			{
				ServiceKeys.ef(325064864),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(4), 6),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(4), 6),
					new ErrorHandlingConfiguration(7)
					)
			},
			{
				ServiceKeys.ef(325064949),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(4), 6),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(4), 6),
					new ErrorHandlingConfiguration(7)
					)
			},
			{
				ServiceKeys.ef(325064900),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(4), 6),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(4), 6),
					new ErrorHandlingConfiguration(7)
					)
			},
			{
				ServiceKeys.ef(325066512),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(4), 6),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(4), 6),
					new ErrorHandlingConfiguration(7)
					)
			}
		};

		// Four item entries, all CreateNewIfFirst. The first mixes retry kinds:
		// PereodicRetryOptions(5 s, 60), giving 5 s × 60 = 300 s, and ScalableRetryOptions in the
		// second slot. The second is the only NoScheduleOptions in this class built with true. The
		// last two repeat, under other keys, the daily (4 h, 6, 7) and fifteen-minute (30 s, 29,
		// 11) settings also found in the container scope.
		this.itemServicesConfiguration = new Dictionary<string, ServiceConfigurationExtended>
		{
			{
				ServiceKeys.ef(325066593),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)new NoScheduleOptions(false),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(5), 60),
					(RetryOptions)
					new ScalableRetryOptions(5, 2,
						TimeSpan.FromSeconds(5),
						TimeSpan.FromMinutes(230)),
					new ErrorHandlingConfiguration(6)
					)
			},
			{
				ServiceKeys.ef(325066587),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)new NoScheduleOptions(true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(30), 10),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(30), 10),
					new ErrorHandlingConfiguration(11))
			},
			{
				ServiceKeys.ef(325066687),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(4), 6),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromHours(4), 6),
					new ErrorHandlingConfiguration(7)
					)
			},
			{
				ServiceKeys.ef(325066648),
				new ServiceConfigurationExtended(true, ThreadPolicy.CreateNewIfFirst,
					(ScheduleOptions)
					new PereodicScheduleOptions(TimeSpan.FromMinutes(15), true),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(30), 29),
					(RetryOptions)
					new PereodicRetryOptions(TimeSpan.FromSeconds(30), 29),
					new ErrorHandlingConfiguration(11)
					)
			}
		};
	}

	/// <summary>
	/// Container configuration with default values.
	/// </summary>
	public ContainerConfiguration ContainerConfiguration => this.containerConfiguration;

	/// <summary>
	/// Item configuration with default values.
	/// </summary>
	public ItemConfiguration ItemConfiguration => this.itemConfiguration;

	/// <summary>
	/// Database configuration with default values.
	/// </summary>
	public DatabaseConfiguration DatabaseConfiguration => this.databaseConfiguration;

	/// <summary>
	/// Common configuration with default values.
	/// </summary>
	public CommonConfiguration CommonConfiguration => this.commonConfiguration;

	/// <summary>
	/// Common root services configuration with default values.
	/// </summary>
	public KeyValuePair<string, ServiceConfigurationExtended> CommonRootServiceConfiguration =>
		this.commonRootServicesConfiguration;

	/// <summary>
	/// Container root services configuration with default values.
	/// </summary>
	public KeyValuePair<string, ServiceConfigurationExtended> ContainerRootServiceConfiguration =>
		this.containerRootServicesConfiguration;

	/// <summary>
	/// Item root services configuration with default values.
	/// </summary>
	public KeyValuePair<string, ServiceConfigurationExtended> ItemRootServiceConfiguration =>
		this.itemRootServicesConfiguration;

	/// <summary>
	/// Common services configuration with default values.
	/// </summary>
	public IReadOnlyDictionary<string, ServiceConfigurationExtended> CommonServicesConfiguration =>
		this.commonServicesConfiguration;

	/// <summary>
	/// Container services configuration with default values.
	/// </summary>
	public IReadOnlyDictionary<string, ServiceConfigurationExtended> ContainerServiceConfiguration =>
		this.containerServicesConfiguration;

	/// <summary>
	/// Item services configuration with default values.
	/// </summary>
	public IReadOnlyDictionary<string, ServiceConfigurationExtended> ItemServicesConfiguration =>
		this.itemServicesConfiguration;
}
