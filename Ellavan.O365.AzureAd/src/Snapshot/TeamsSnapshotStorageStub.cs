/*
 * An in-memory team storage filled with six fixed teams when it is constructed, so code can
 * enumerate sample teams without reading snapshot files. Search is not supported, so enumeration
 * is the only way to get teams. The sample data covers private teams with varied member settings,
 * guest settings on some, repeated display names, and a repeated object id where one copy has only
 * an owner and the other has a member and an owner.
 */
using System;
using System.Collections.Generic;

using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class TeamsSnapshotStorageStub : SnapshotStorage<Team> 
	{
		/// <summary>
		/// Filled once by the constructor; enumeration returns these same Team objects in insertion
		/// order.
		/// </summary>
		private List<Team> teams = new List<Team>();

		public TeamsSnapshotStorageStub() 
		{
			Initialize();
		}

		private void Initialize()
		{
			Team teamOne = new Team();
			teamOne.ObjectId = new Guid("b0215a09-ef1b-445d-a64b-bfbd389b6620");
			teamOne.Description = "Key initiatives";
			teamOne.DisplayName = "Key initiatives";
			teamOne.Visibility = "Private";
			teamOne.MemberSettings.AllowCreateUpdateChannels = true;
			teamOne.MemberSettings.AllowCreatePrivateChannels = true;
			teamOne.MemberSettings.AllowDeleteChannels = true;
			teamOne.MemberSettings.AllowAddRemoveApps = true;
			teamOne.MemberSettings.AllowCreateUpdateRemoveTabs = true;
			teamOne.MemberSettings.AllowCreateUpdateRemoveConnectors = true;
			teams.Add(teamOne);

			Team teamTwo = new Team();
			teamTwo.ObjectId = new Guid("3a3f5e16-5d0f-4aa5-ad8a-ecfe58d8fb18");
			teamTwo.Description = "Marketing Slogan Ideas";
			teamTwo.DisplayName = "Marketing Slogans";
			teamTwo.Visibility = "Private";
			teamTwo.MemberSettings.AllowCreateUpdateChannels = true;
			teamTwo.MemberSettings.AllowCreatePrivateChannels = false;
			teamTwo.MemberSettings.AllowDeleteChannels = true;
			teamTwo.MemberSettings.AllowAddRemoveApps = true;
			teamTwo.MemberSettings.AllowCreateUpdateRemoveTabs = true;
			teamTwo.MemberSettings.AllowCreateUpdateRemoveConnectors = true;
			teams.Add(teamTwo);

			// Teams three to six all share the display name ElevateSales with different object ids
			// (except five and six), so name lookups cannot tell them apart.
			Team teamThree = new Team();
			teamThree.ObjectId = new Guid("f6e1a4c1-7818-4818-85c5-8b7777295d36");
			teamThree.DisplayName = "ElevateSales";
			teamThree.Visibility = "Private";
			teamThree.MemberSettings.AllowCreateUpdateChannels = true;
			teamThree.MemberSettings.AllowCreatePrivateChannels = false;
			teamThree.MemberSettings.AllowDeleteChannels = true;
			teamThree.MemberSettings.AllowAddRemoveApps = true;
			teamThree.MemberSettings.AllowCreateUpdateRemoveTabs = true;
			teamThree.MemberSettings.AllowCreateUpdateRemoveConnectors = true;
			teams.Add(teamThree);

			// From this team on, guest settings are also set: guests may create or update channels
			// but may not delete them.
			Team teamFour = new Team();
			teamFour.ObjectId = new Guid("179ab1fe-c645-4665-a873-ef0c9415e1a2");
			teamFour.DisplayName = "ElevateSales";
			teamFour.Visibility = "Private";
			teamFour.MemberSettings.AllowCreateUpdateChannels = true;
			teamFour.MemberSettings.AllowCreatePrivateChannels = false;
			teamFour.MemberSettings.AllowDeleteChannels = true;
			teamFour.MemberSettings.AllowAddRemoveApps = true;
			teamFour.MemberSettings.AllowCreateUpdateRemoveTabs = true;
			teamFour.MemberSettings.AllowCreateUpdateRemoveConnectors = true;
			teamFour.GuestSettings.AllowCreateUpdateChannels = true;
			teamFour.GuestSettings.AllowDeleteChannels = false;
			teams.Add(teamFour);

			// Holds an owner but no members, because the member built below is added only to the
			// sixth team.
			Team teamFive = new Team();
			teamFive.ObjectId = new Guid("3240ce6c-c453-41d8-9fde-c64c26eff00c"); ;
			teamFive.DisplayName = "ElevateSales";
			teamFive.Visibility = "Private";
			teamFive.MemberSettings.AllowCreateUpdateChannels = true;
			teamFive.MemberSettings.AllowCreatePrivateChannels = false;
			teamFive.MemberSettings.AllowDeleteChannels = true;
			teamFive.MemberSettings.AllowAddRemoveApps = true;
			teamFive.MemberSettings.AllowCreateUpdateRemoveTabs = true;
			teamFive.MemberSettings.AllowCreateUpdateRemoveConnectors = true;
			teamFive.GuestSettings.AllowCreateUpdateChannels = true;
			teamFive.GuestSettings.AllowDeleteChannels = false;
			// The member and owner objects are shared: the sixth team points at the same
			// instances, so a change to one shows in both teams.
			ConversationMember member = new ConversationMember();
			member.DisplayName = "Alex";
			member.Email = "Alex@tenant.example";
			member.ObjectId = new Guid("47957080-569d-452a-979f-39a05a3482d7");
			ConversationMember owner = new ConversationMember();
			owner.DisplayName = "Admin";
			owner.ObjectId = new Guid("06486d72-40e3-43fc-ae29-05f282831a32");
			teamFive.Owners.Add(owner);
			teams.Add(teamFive);

			Team teamSix = new Team();
			// Uses the same object id as the fifth team, so enumeration yields two teams with one
			// id, differing only in their member list.
			teamSix.ObjectId = new Guid("3240ce6c-c453-41d8-9fde-c64c26eff00c");
			teamSix.DisplayName = "ElevateSales";
			teamSix.Visibility = "Private";
			teamSix.MemberSettings.AllowCreateUpdateChannels = true;
			teamSix.MemberSettings.AllowCreatePrivateChannels = false;
			teamSix.MemberSettings.AllowDeleteChannels = true;
			teamSix.MemberSettings.AllowAddRemoveApps = true;
			teamSix.MemberSettings.AllowCreateUpdateRemoveTabs = true;
			teamSix.MemberSettings.AllowCreateUpdateRemoveConnectors = true;
			teamSix.GuestSettings.AllowCreateUpdateChannels = true;
			teamSix.GuestSettings.AllowDeleteChannels = false;
			teamSix.Members.Add(member);
			teamSix.Owners.Add(owner);
			teams.Add(teamSix);
		}

		/// <summary>
		/// Both search methods throw NotSupportedException; callers must enumerate instead.
		/// </summary>
		public override Team FindOne(SearchRequest request)
		{
			throw new NotSupportedException();
		}

		public override IEnumerable<Team> FindAll(SearchRequest request)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns an enumerator over the live list, so every pass yields the same six objects.
		/// </summary>
		public override IEnumerator<Team> GetEnumerator()
		{
			return teams.GetEnumerator();
		}
	}
}
