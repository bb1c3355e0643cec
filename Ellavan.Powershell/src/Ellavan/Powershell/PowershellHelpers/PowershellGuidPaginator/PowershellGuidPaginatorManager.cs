using Ellavan.Powershell.PowershellHelpers.PowershellGuidPaginator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Powershell.PowershellHelpers.PowershellGuidPaginator
{
	/// <summary>
	/// A class that will run the powershell and call appropriate split policies to generate guid bounds
	/// , collect data by topping with required contract, etc.
	/// </summary>
	public class PowershellGuidPaginatorManager
	{
		MailboxQueryRunner splitQ;
		IPowershellPaginatorResultHolder resultHolder;

		IPowershellGuidPolicy splitPolicy;

		/// <summary>
		/// Initializes a <see cref="MailboxQueryRunner"/> object for executing powershell queries on <see cref="IPowershellConnection"/>, which has been already open.
		/// </summary>
		/// <param name="conn"><see cref="IPowershellConnection"/> required to execute powershell to collect data. This connection will be passed to splitQ</param>
		/// <param name="cmdletName">PowershellConnection script command (cmdlet) name we're going to relyon by splitQ</param>
		/// <param name="resultHolder"></param>
		/// <param name="splitPolicy"></param>
		public PowershellGuidPaginatorManager(IPowershellConnection conn, string cmdletName, string CmdletParam, IPowershellPaginatorResultHolder resultHolder, IPowershellGuidPolicy splitPolicy)
		{
			splitQ = new MailboxQueryRunner(conn, cmdletName, CmdletParam);
			this.resultHolder = resultHolder;
			this.splitPolicy = splitPolicy;
		}

		bool traceVerbose = false;

		public bool TraceVerbose { get { return traceVerbose; } set { traceVerbose = value; } }

		/// <summary>
		/// Adds an argument to cmdletName (passed to constructor)
		/// </summary>
		/// <param name="param"></param>
		public void AddCmdletParam(string param)
		{
			splitQ.AddFilter(param);
		}

		/// <summary>
		/// Adds FilterExpression to cmdlet (directly to splitQ)
		/// </summary>
		/// <param name="expr"></param>
		public void SetFilterExpression(string expr)
		{
			splitQ.SetAdditionalFilter(expr);
		}

		/// <summary>
		/// Sets a bunch of cmdlet params and calls <see cref="AddCmdletParam(string)"/>
		/// </summary>
		/// <param name="cmdletParams"></param>
		public void AddCmdletParams(string [] cmdletParams)
		{
			foreach (var item in cmdletParams)
			{
				AddCmdletParam(item);
			}
		}

		/// <summary>
		/// Splits initial bounds until the estant is splitted enough to meet criteria and then executes script with appropriate <see cref="PowershellGuidBounds"/> limits
		/// </summary>
		public void DoCollect()
		{
			// initial bounds to start with
			List<PowershellGuidBounds> curBounds = splitPolicy.Bounds.Split(splitPolicy.InitialSplitCount);

			int iterCount;
			int iterSucceeded;

			List<PowershellGuidBounds> newcurBounds = new List<PowershellGuidBounds>();
			// Ends once a pass produces no oversized ranges; an empty initial list still runs one
			// empty pass.
			do // we should start from something as we have no initial bounds except
			{
				iterCount = 0;
				iterSucceeded = 0;
				// Every range is queried once per pass; ranges that fill the limit are split and
				// queued for the next pass, the others are handed to the result holder.
				foreach (var item in curBounds)
				{
					++iterCount;
					var res = splitQ.QueryMailboxes(item, splitPolicy.MaxResultSize, traceVerbose);
					System.Diagnostics.Trace.TraceInformation(Strings.InfoLoop, item.GetLeftBound(), item.GetRightBound(), res.Count);
					// Reaching the limit exactly counts as overflow, since a truncated result
					// cannot be told from a complete one.
					if (res.Count >= splitPolicy.MaxResultSize)
					{
						// Needs SplitCount of at least 2, otherwise Split throws; a range that
						// cannot shrink further keeps being split, so the loop ends only when
						// every part returns fewer than MaxResultSize.
						newcurBounds.AddRange(item.Split(splitPolicy.SplitCount));
					}
					else
					{
						++iterSucceeded;
						if (traceVerbose) System.Diagnostics.Trace.TraceInformation(Strings.InfoLoopSuccess);
						resultHolder.PutObjects(res);
					}
				}
				curBounds.Clear();
				// Copied before clearing, because curBounds and newcurBounds must not be the same
				// list.
				curBounds = newcurBounds.ToList();
				newcurBounds.Clear();
				if (traceVerbose) System.Diagnostics.Trace.TraceInformation(Strings.InfoLoopCount, iterCount, iterSucceeded, iterCount-iterSucceeded);
			} while (curBounds.Count > 0);
		}
	}
}
