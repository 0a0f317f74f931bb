// Stand-in for the customer-support SDK (Helpshift.HelpshiftSdk): takes the user id it is given and logs
// the FAQ and conversation screens it is asked to open, with the metadata filed with them; there is no
// support service behind it, so no replies wait and the unread count is 0.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		static HelpshiftSdk s_instance;

		public static HelpshiftSdk getInstance()
		{
			if (s_instance == null)
			{
				s_instance = new HelpshiftSdk();
			}
			return s_instance;
		}

		public void setUserIdentifier(string identifier)
		{
		}

		/// <summary>Opens the FAQ screen; metadata goes with any question asked from it.</summary>
		public void showFAQs(Dictionary<string, object> metadata)
		{
			Debug.Log("Helpshift.showFAQs: " + Describe(metadata));
		}

		/// <summary>Opens a conversation with support, filed with the metadata.</summary>
		public void showConversation(Dictionary<string, object> metadata)
		{
			Debug.Log("Helpshift.showConversation: " + Describe(metadata));
		}

		/// <summary>The unread support replies (none: the stand-in has no inbox). Asked with isAsync,
		/// the SDK would report a fresh count later; with no inbox there is nothing new to report.</summary>
		public int getNotificationCount(bool isAsync)
		{
			return 0;
		}

		static string Describe(Dictionary<string, object> metadata)
		{
			return string.Join(" ", metadata.Select(entry => entry.Key + "=" + entry.Value));
		}
	}
}
