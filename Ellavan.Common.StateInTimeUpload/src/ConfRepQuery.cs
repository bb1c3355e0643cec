/*
 * Holds the T-SQL text for a five-table store: sessions, objects per session, shared property
 * names, properties per object and values per property. The create and drop scripts can be rerun
 * safely; the other batches read by ID, get or create sessions, and insert or update objects and
 * property values through named parameters. Some batches assign to @ObjectID or @PropertyID, so
 * those must be bound as parameters.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Ellavan.Common.StateInTimeUpload
{
    public static class ConfRepQuery
    {
        /// <summary>
        /// Returns the last identity value issued for Session, even if that row has since been
        /// deleted.
        /// </summary>
        public static string SelectSessionID = "select IDENT_CURRENT" + "('Session') as lastSessionID"; 
        /// <summary>
        /// Reseeds the Session identity to 0, so later inserts restart numbering from a low ID
        /// instead of continuing after the highest one used.
        /// </summary>
        public static string ZeroSessionID = "DBCC CHECKIDENT" + "('[Session]', RESEED, 0)";

        #region Tables creation
        #pragma warning disable 1591
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "WARNING: Cannot modify the query for conform. rules!!!")]
        #pragma warning restore 1591
        public static string CreateTables
        {
            get
            {
                // Each table is created only when sysobjects has no user table of that name. The
                // order matters because Object references Session, Property references Object and
                // PropertyName, and PropertyValue references Property; the cascades mean deleting
                // a session also removes its objects, properties and values.
                return @"
if not exists (select 1 from sysobjects where name='Session' and type='U')
begin
create table [Session] (
	[ID] bigint identity(1,1) not null primary key,
	[Name] nvarchar(256) null,
	[Date] datetime not null
)
end

if not exists (select 1 from sysobjects where name='Object' and type='U')
begin
create table [Object] (
	[ID] bigint identity(1,1) not null primary key,
	[SessionID] bigint not null references [Session](ID)
		on delete cascade on update no action,
	[GUID] nvarchar(64) null,
	[SID] nvarchar(128) null,
	[When] datetime not null,
	[WhoType] nvarchar(64) not null,
    [WhoName] nvarchar(512) not null,
    [WhoSid] nvarchar(128) not null,
    [Action] nchar(1) not null,
    [ObjectType] nvarchar(64) not null,
    [ObjectName] nvarchar(512) not null,
    [ObjectPath] nvarchar(512) null,
	[ItemID] varchar(64) not null,
	[ItemName] nvarchar(64) not null,
	[ItemPath] nvarchar(2000) null,
    [CheckpointName] nvarchar(255) null
)
end

if not exists (select 1 from sysobjects where name='PropertyName' and type='U')
create table [PropertyName] (
	[ID] bigint identity(1,1) not null primary key,
	[Name] nvarchar(256) not null unique,
)

if not exists (select 1 from sysobjects where name='Property' and type='U')
begin
create table [Property] (
	[ID] bigint identity(1,1) not null primary key,
	[ObjectID] bigint not null references [Object](ID)
		on delete cascade on update no action,
	[NameID] bigint not null references [PropertyName](ID)
		on delete cascade on update no action
)
end

if not exists (select 1 from sysobjects where name='PropertyValue' and type='U')
begin
create table [PropertyValue] (
	[PropertyID] bigint not null references [Property](ID)
		on delete cascade on update no action,
	[Value] nvarchar(max) not null,
	[BeforeValue] nvarchar(max) null
)
end
";
            }
        }
        #pragma warning disable 1591
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "WARNING: Cannot modify the query for conform. rules!!!")]
        #pragma warning restore 1591
        public static string DeleteTables
        {
            get
            {
                // Drops children before parents, the reverse of creation, since a table still
                // referenced by a foreign key cannot be dropped.
                return @"
if exists (select 1 from sysobjects where name='PropertyValue' and type='U')
	drop table [PropertyValue]
if exists (select 1 from sysobjects where name='Property' and type='U')
	drop table [Property]
if exists (select 1 from sysobjects where name='PropertyName' and type='U')
	drop table [PropertyName]
if exists (select 1 from sysobjects where name='Object' and type='U')
	drop table [Object]
if exists (select 1 from sysobjects where name='Session' and type='U')
	drop table [Session]
";
            }
        }
        #endregion

        #region Sessions
        public static string GetSessions
        {
            get
            {
                // Lists only sessions with a non-empty name, ordered by name, with the date
                // formatted as style 120 (yyyy-mm-dd hh:mi:ss).
                return @"
select [ID], [Name], isnull(convert(nvarchar(64), [Date], 120), '') as [Date] from [Session]
where isnull(len([Name]), 0) > 0
order by [Name]
";
            }
        }

        public static string AddSession
        {
            get
            {
                // Get-or-create by @Name, where an existing session keeps its original date. For a
                // new name the first select yields an empty result set and the inserted row
                // arrives in a second one, so the reader must advance past the empty set.
                return @"
select top 1 [ID], [Name], [Date] from [Session]
where [Name] = @Name;

if (@@rowcount = 0)
begin
insert into [Session] ([Name], [Date])
values (@Name, getdate())
select [ID], @Name as [Name], [Date] from [Session] where [ID] = scope_identity()
end
";
            }
        }

        public static string RemoveSession
        {
            get
            {
                // Deletes values, properties, objects and then the session, so no step leaves a
                // row pointing at a deleted parent.
                return @"
delete from [PropertyValue] where [PropertyID] in (
	select [Property].[ID] from [Property] 
	where [ObjectID] in (
		select [ID] from [Object] where [SessionID] = @SessionID))

delete from [Property] where [ObjectID] in (
	select [ID] from [Object] where [SessionID] = @SessionID)

delete from [Object] where [SessionID] = @SessionID

delete from [Session] where [ID] = @SessionID
";
            }
        }
        #endregion

        #region Objects
        public static string GetObject
        {
            get
            {
                return @"
select [ID], [GUID], [SID], [ObjectType], [ObjectPath], [ObjectName]
from [Object]
where [ID] = @ObjectID
";
            }
        }
        public static string GetObjectProperties
        {
            get
            {
                // The left join keeps one row with null property columns when the object has no
                // values; otherwise there is one row per PropertyValue row. OldValue is each
                // stored value, while NewValue is one value, picked by top 1 with no ordering,
                // whose BeforeValue is null or not 'exists'; the explicit null test is needed
                // because a null BeforeValue fails the != comparison.
                return @"
insert into Object0 with (tablockx)
select 
	@SessionID as SessionID,
    o.CheckpointName,
	o.WhoType,
	o.WhoName,
	o.WhoSid,
	o.[Action],
	o.ObjectType,
	o.ObjectName,
	o.ObjectPath,
	o.ItemID as ItemType,
	o.ItemName,
	o.[When],
	pv.PropertyValueId,
	ltrim(pv.Name) as Property,
	pv.OldValue,
	pv.NewValue
from [Object] o with (nolock)
	left join
	(
	select
		p.ObjectID,
		p.Id as PropertyID,
        pv.PropertyID as PropertyValueID,
		pn.Name,
		pv.[Value] as OldValue,
		nv.[Value] as NewValue
	from
		[Property] p
		inner join PropertyValue pv on p.ID = pv.PropertyID
		left join PropertyName pn on p.[NameID] = pn.[ID]		
		outer apply
		(
		select top 1 [Value] from PropertyValue PV where PV.PropertyID = p.ID and (BeforeValue != 'exists' or BeforeValue is null)
		) nv
		where [p].[ObjectID] = @ObjectID
	) pv on pv.ObjectID = o.ID
	where o.[ID] = @ObjectID
	order by o.[When]
";
            }
        }
        public static string GetObjectTypeByID
        {
            get
            {
                // Returns an empty string when the column is null but no row at all when the ID is
                // absent; the GUID and property-name lookups below behave the same way.
                return @"
select top 1 ISNULL([ObjectType], '') 
from [Object]
where [ID] = @ObjectID
";
            }
        }
        public static string GetObjectGuidByID
        {
            get
            {
                return @"
select top 1 ISNULL([GUID], '') 
from [Object]
where [ID] = @ObjectID
";
            }
        }
        public static string GetPropertyNameByID
        {
            get
            {
                return @"
select top 1 ISNULL([Name], '') 
from [PropertyName]
where [ID] = @NameID
";
            }
        }

        public static string RemovePropertyValue
        {
            get
            {
                return @"
delete from [PropertyValue] where [PropertyID] = @PropertyID
delete from [Property] where [ID] = @PropertyID
";
            }
        }

        public static string AddOrUpdatePropertyValue
        {
            get
            {
                // Does nothing when @NameID is not a known name. A new property gets its Property
                // row and first value together. For an existing one, a value is added only while
                // none of its rows has a null or non-'exists' BeforeValue: a stored 'exists' row
                // does not block a second call, but any other stored row makes later calls do
                // nothing.
                return @"
if exists(select 1 from [PropertyName] where [ID] = @NameID)
begin

if not exists (select 1 from [Property] where [ObjectID] = @ObjectID and [NameID] = @NameID)
begin
    insert into [Property] ([ObjectID], [NameID])
    values (@ObjectID, @NameID)
    select @PropertyID = scope_identity()
    insert into [PropertyValue] ([PropertyID], [Value], [BeforeValue])
    values (@PropertyID, @Value, @BeforeValue)
end
else
begin
    select top 1 @PropertyID = [ID] from [Property] 
    where [ObjectID] = @ObjectID and [NameID] = @NameID
    if not exists (select 1 from PropertyValue where [PropertyID] = @PropertyID and ([BeforeValue] != 'exists' or [BeforeValue] is null))
    insert into [PropertyValue] ([PropertyID], [Value], [BeforeValue])
    values (@PropertyID, @Value, @BeforeValue)
end

end
";
            }
        }

        public static string RemoveObject
        {
            get
            {
                // Removes one property of @ObjectID, found by @NameID, together with its values,
                // and leaves the Object row in place; with no match @@rowcount is 0 and nothing is
                // deleted.
                return @"
select @PropertyID = [ID] from [Property] 
where [ObjectID] = @ObjectID and [NameID] = @NameID

if (@@rowcount > 0)
begin
	delete from [PropertyValue] where [PropertyID] = @PropertyID
	delete from [Property] where [ID] = @PropertyID
end
";
            }
        }

        /// <summary>
        /// On update, GUID, type, time, actor, action and item fields are overwritten, while name
        /// and path keep any existing non-null value and SID is filled only when empty and the
        /// action is not 'D'.
        /// </summary>
        public static string AddOrUpdateObject
        {
            get
            {
                // Does nothing unless @GUID, @SID or @Path is given. Matching within @SessionID
                // prefers GUID, then SID, then path, so with @GUID null and both others set only
                // SID is used. When no row matches, select top 1 leaves @ObjectID as passed in, so
                // it must arrive as 0 or null to reach the insert, which writes the new ID back to
                // @ObjectID.
                return @"
if @GUID is not null or @SID is not null or @Path is not null
begin

if @GUID is null and @SID is not null
begin
    select top 1 @ObjectID = [ID]
    from [Object] 
    where [Object].[SessionID] = @SessionID and [Object].[SID] = @SID
end
else if @GUID is null and @Path is not null
begin
    select top 1 @ObjectID = [ID]
    from [Object] 
    where [Object].[SessionID] = @SessionID and [Object].[ObjectPath] = @Path
end
else if @GUID is not null
begin
    select top 1 @ObjectID = [ID]
    from [Object] 
    where [Object].[SessionID] = @SessionID and [Object].[GUID] = @GUID
end
else
    select @ObjectID = 0

if @ObjectID > 0
begin

	update [Object] set
		[GUID] = @GUID,
        -- Do not update SID if being deleted.
        [SID] = case when @Action != 'D' then coalesce([SID], @SID) else [SID] end,
		[ObjectType] = @ObjectType,
        [ObjectName] = coalesce([ObjectName], @Name),
        [ObjectPath] = coalesce([ObjectPath], @Path),
		[When] = @When,
        [WhoType] = @WhoType, [WhoName] = @WhoName, [WhoSid] = @WhoSid,
		[Action] = @Action, [ItemID] = @ItemID, [ItemName] = @ItemName 
	where [ID] = @ObjectID

end
else
begin

	insert into [Object] ([SessionID], [GUID], [SID], [ObjectType], [ObjectName], [ObjectPath], [When], [WhoType], [WhoName], [WhoSid], [Action], [ItemID], [ItemName]) values 
	(@SessionID, @GUID, @SID, @ObjectType, @Name, @Path, @When, @WhoType, @WhoName, @WhoSid, @Action, @ItemID, @ItemName) 
	select @ObjectID = scope_identity()

end

end
";
            }
        }
        #endregion
    }
}
