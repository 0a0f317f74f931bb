// Stand-in for the customer-support SDK (Helpshift.HelpshiftSdk): takes the user id it is given; there
// is no support inbox, so no replies wait and the unread count is 0.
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

		/// <summary>The unread support replies (none: the stand-in has no inbox). Asked with isAsync,
		/// the SDK would report a fresh count later; with no inbox there is nothing new to report.</summary>
		public int getNotificationCount(bool isAsync)
		{
			return 0;
		}
	}
}
