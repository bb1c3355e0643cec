/*
 * Builds every SQL command the collector runs, each as a SqlCommandEx made by one private factory,
 * NewCommand, so all commands share the connection pool, deadlock-retry settings and cancellation
 * token given to the constructor. Command text comes from FormatStrings fragments: some methods
 * use one fragment as is, others splice a caller's database name between fragments, one binds a
 * caller value as a parameter, and two mark the text as a stored procedure name. Methods only
 * build commands, leaving execution to callers such as ContractRepository. No state changes after
 * construction, so the builders can be called in any order and any number of times.
 */
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
using System;
using System.Data;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Sit.Configuration;

internal sealed partial class SqlCollectContext : ISqlContext
{
	/// <summary>
	/// Set once in the constructor and read only by NewCommand, so every command made by this
	/// instance gets the same pool, retry settings and token.
	/// </summary>
	private readonly ISqlConnectionPool _connectionPool;
	private readonly ConnectInfo _connectInfo;
	private readonly CancellationToken _cancellationToken;

	/// <summary>
	/// Only connectionPool is checked for null; connectInfo is stored as given and first
	/// dereferenced when NewCommand reads its deadlock-retry values, so a null there surfaces on
	/// the first command rather than here.
	/// </summary>
	public SqlCollectContext(ISqlConnectionPool connectionPool, ConnectInfo connectInfo, CancellationToken cancellationToken)
	{
		if (connectionPool == null)
			throw new ArgumentNullException(FormatStrings.Get(1048349534));

		_connectionPool = connectionPool;
		_connectInfo = connectInfo;
		_cancellationToken = cancellationToken;
	}

	/// <summary>
	/// The thirteen CreateCommandNN methods take no input: each wraps one fixed fragment, so
	/// repeated calls return separate commands with identical text.
	/// </summary>
	public IDbCommand CreateCommand01()
	{
		return NewCommand(FormatStrings.Get(1048349507));
	}

	public IDbCommand CreateCommand02()
	{
		return NewCommand(FormatStrings.Get(1048348766));
	}

	public IDbCommand CreateCommand03()
	{
		return NewCommand(FormatStrings.Get(1048349150));
	}

	public IDbCommand CreateCommand04()
	{
		return NewCommand(FormatStrings.Get(1048349112));
	}

	public IDbCommand CreateCommand05()
	{
		return NewCommand(FormatStrings.Get(1048349062));
	}

	public IDbCommand CreateCommand06()
	{
		return NewCommand(FormatStrings.Get(1048349039));
	}

	public IDbCommand CreateCommand07()
	{
		return NewCommand(FormatStrings.Get(1048348960));
	}

	public IDbCommand CreateCommand08()
	{
		return NewCommand(FormatStrings.Get(1048360676));
	}

	public IDbCommand CreateCommand09()
	{
		return NewCommand(FormatStrings.Get(1048360530));
	}

	public IDbCommand CreateCommand10()
	{
		return NewCommand(FormatStrings.Get(1048360507));
	}

	public IDbCommand CreateCommand11()
	{
		return NewCommand(FormatStrings.Get(1048360460));
	}

	public IDbCommand CreateCommand12()
	{
		return NewCommand(FormatStrings.Get(1048360912));
	}

	public IDbCommand CreateCommand13()
	{
		return NewCommand(FormatStrings.Get(1048360867));
	}

	/// <summary>
	/// The fragments are joined around the database name, and CommandType.StoredProcedure makes the
	/// provider send the result as a procedure name rather than as a batch;
	/// CreateStoredProcedureCommand02 uses the same leading fragment and differs only in the
	/// trailing one.
	/// </summary>
	public IDbCommand CreateStoredProcedureCommand01(string database)
	{
		string text = FormatStrings.Get(1048360847) + database + FormatStrings.Get(1048360823);
		SqlCommandEx command = NewCommand(text);
		command.CommandType = CommandType.StoredProcedure;
		return command;
	}

	/// <summary>
	/// Every CreateNamedCommandNN and SelectContractsCommand use the same leading fragment, then
	/// the database name as given, then their own trailing fragment; for a database "Sales" the
	/// text is prefix + "Sales" + suffix, with nothing added between them.
	/// </summary>
	public IDbCommand CreateNamedCommand01(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048360795);
		return NewCommand(text);
	}

	public IDbCommand CreateStoredProcedureCommand02(string database)
	{
		string text = FormatStrings.Get(1048360847) + database + FormatStrings.Get(1048360724);
		SqlCommandEx command = NewCommand(text);
		command.CommandType = CommandType.StoredProcedure;
		return command;
	}

	/// <summary>
	/// Unlike the other builders, the caller's value is not joined into the text: AddWithValue
	/// binds it to one named parameter, so the fixed text refers to it by that name.
	/// </summary>
	public IDbCommand CreateParameterizedCommand(string value)
	{
		SqlCommandEx command = NewCommand(FormatStrings.Get(1048360707));
		command.Parameters.AddWithValue(FormatStrings.Get(1048360023), value);
		return command;
	}

	public IDbCommand CreateNamedCommand02(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048360005);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand03(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359986);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand04(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359982);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand05(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359936);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand06(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048360422);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand07(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048360386);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand08(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048360349);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand09(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048360330);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand10(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048360302);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand11(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048360257);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand12(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048360208);
		return NewCommand(text);
	}

	/// <summary>
	/// ContractRepository.CreateCommand calls this with its DbObject.Name, and
	/// ContractRepository.ReadObject then turns each row of the result into a Contract.
	/// </summary>
	public IDbCommand SelectContractsCommand(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359672);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand14(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359646);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand15(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359612);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand16(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359581);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand17(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359551);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand18(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359515);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand19(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359476);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand20(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359456);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand21(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359927);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand22(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359906);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand23(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359879);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand24(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359809);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand25(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359776);
		return NewCommand(text);
	}

	public IDbCommand CreateNamedCommand26(string database)
	{
		string text = FormatStrings.Get(1048360813) + database + FormatStrings.Get(1048359746);
		return NewCommand(text);
	}

	/// <summary>
	/// The database name is inserted three times between four fragments; the last two fragments are
	/// the same ones CreateCompositeCommand03 ends with, so changing either of them affects both
	/// commands.
	/// </summary>
	public IDbCommand CreateCompositeCommand01(string database)
	{
		string text = FormatStrings.Get(1048359715) + database + FormatStrings.Get(1048359122) + database + FormatStrings.Get(1048359079) + database + FormatStrings.Get(1048359016);
		return NewCommand(text);
	}

	public IDbCommand CreateCompositeCommand02(string database)
	{
		string text = FormatStrings.Get(1048358935) + database + FormatStrings.Get(1048359366) + database + FormatStrings.Get(1048359340);
		return NewCommand(text);
	}

	/// <summary>
	/// The database name is inserted four times between five fragments; with "Sales" the text reads
	/// f1, Sales, f2, Sales, f3, Sales, f4, Sales, f5.
	/// </summary>
	public IDbCommand CreateCompositeCommand03(string database)
	{
		string text = FormatStrings.Get(1048359276) + database + FormatStrings.Get(1048362672) + database + FormatStrings.Get(1048362629) + database + FormatStrings.Get(1048359079) + database + FormatStrings.Get(1048359016);
		return NewCommand(text);
	}

	/// <summary>
	/// This and CreateCompositeCommand05 share the first and last fragments and differ only in the
	/// fragment between the two copies of the database name.
	/// </summary>
	public IDbCommand CreateCompositeCommand04(string database)
	{
		string text = FormatStrings.Get(1048362549) + database + FormatStrings.Get(1048362499) + database + FormatStrings.Get(1048362990);
		return NewCommand(text);
	}

	public IDbCommand CreateCompositeCommand05(string database)
	{
		string text = FormatStrings.Get(1048362549) + database + FormatStrings.Get(1048362927) + database + FormatStrings.Get(1048362990);
		return NewCommand(text);
	}

	/// <summary>
	/// The sole place commands are constructed, so a change to the timeout or retry settings here
	/// applies to every builder above.
	/// </summary>
	private SqlCommandEx NewCommand(string commandText)
	{
		// Both null and empty text are reported as ArgumentNullException.
		if (string.IsNullOrEmpty(commandText))
			throw new ArgumentNullException(FormatStrings.Get(1048362853));

		// The retry count and retry timeout are read from _connectInfo each time a command is made
		// and are passed to SqlCommandEx along with the shared pool and token.
		var command = new SqlCommandEx(commandText, _connectionPool, _connectInfo.DeadlockRetryCount, _connectInfo.DeadlockRetryTimeout, _cancellationToken);
		// IDbCommand counts CommandTimeout in seconds, so 600 lets a statement run for up to ten
		// minutes before it times out.
		command.CommandTimeout = 600;
		return command;
	}
}
