/*
 * Imports event records through the shared DataBaseImporter base. Each raw record string is parsed
 * as a NewEventLogRecord. The extended fields of that record are then copied into the event's
 * DataRow.
 */
using System;
using System.Data;
using ELMLib;
using RepositoryLib;

namespace EventManager
{
	public class ElmDataBaseImporter : DataBaseImporter
	{
		public ElmDataBaseImporter(string tempDir) : base(tempDir)
		{
		}

		protected override NewEventLogRecord ParseRecord(string record)
		{
			NewEventLogRecord result = NewEventLogRecord.Parse(record);
			return result;
		}
		protected override void FillAdvancedRows(DataRow eventRow, EventLogRecord record)
		{
			// The cast assumes every record reaching this point came from ParseRecord above; any
			// other EventLogRecord subtype would throw InvalidCastException here.
			NewEventLogRecord newRecord = (NewEventLogRecord)record;
			eventRow["OpcodeDisplayName"] = newRecord.OpCode;
            // The first bit is checked before the second, so a record with both bits set gets only
            // the Audit_Failure text appended.
            if ((newRecord.HKeywords & 4503599627370496ul) == 4503599627370496ul)
            {
                eventRow["KeywordsDisplayNames"] = newRecord.Keywords + LocHelper.Despatcher_Info.Audit_Failure;
            }
            else if ((newRecord.HKeywords & 9007199254740992ul) == 9007199254740992ul)
            {
                eventRow["KeywordsDisplayNames"] = newRecord.Keywords + LocHelper.Despatcher_Info.Audit_Success;
            }
            else
            {
                eventRow["KeywordsDisplayNames"] = newRecord.Keywords;
            }
			// A negative level leaves LevelDisplayName untouched, so the column keeps whatever
			// default the row already has.
			if (newRecord.Level >= 0)
			{
				eventRow["LevelDisplayName"] = newRecord.Level;
			}
			eventRow["ActivityID"] = newRecord.ActivityID;
			eventRow["RelatedActivityID"] = newRecord.RelatedActivityID;
			eventRow["Qualifiers"] = newRecord.Qualifiers;
			eventRow["Version"] = newRecord.VersionID;
			// An empty or null LongCompName falls back to the Computer value.
			eventRow["MachineName"] = string.IsNullOrEmpty(newRecord.LongCompName) ? newRecord.Computer : newRecord.LongCompName;
		}
	}
}
