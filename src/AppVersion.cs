using System;
using UnityEngine;

public static class AppVersion
{
	public const int PD_CHANGE_VERIFICATION_VERSION = 42;
	public const int ARKANOID_VERSION = 41;
	public const int BOMBERMAN_VERSION = 51;
	public const int CENTIPEDE_VERSION = 52;
	public const int DONKEYKONG_VERSION = 53;
	public const int EXCITEBIKE_VERSION = 54;
	public const int TOURNAMENT_VERSION = 55;
	public const int GALAGA_VERSION = 56;
	public const int JAMAICA_VERSION = 57;
	public const int PROGRESSIVE_VERSION = 58;
	public const int ICE_CLIMBERS_VERSION = 59;
	/// <summary>
	/// CURRENT_VERSION must name the newest constant above, since _VersionNumber and fullVersion
	/// report it.
	/// </summary>
	public const int CURRENT_VERSION = ICE_CLIMBERS_VERSION;
	public const int PROMOAPI = 2;
		
	private static int _buildDate;
	private static int _jenkinsBuildNumber;
	private static bool updatedFromFile = false;
	private static int _baseVersion = 0;
	

	public static int _VersionNumber
	{
		get
		{
			return CURRENT_VERSION;			
		}
	}

	public static string companyName
	{
		get
		{
			return "MelroNor";
		}
	}

	public static int majorVersion
	{
		get
		{
			return 59;
		}
	}

	public static int BaseVersion
	{
		get
		{
			return _baseVersion;
		}
	}
	
	/// <summary>
	/// The build getters load the resource lazily on first read, and updatedFromFile keeps that to
	/// one load.
	/// </summary>
	public static int buildDateInt
	{
		get
		{
			if (!updatedFromFile) 
			{
				UpdateFromFile();
			}
			return _buildDate;
		}
		private set
		{
			_buildDate = value;
		}
	}

	public static int buildDate
	{
		get
		{
			if (!updatedFromFile) 
			{
				UpdateFromFile();
			}
			return _buildDate;
		}
	}

	public static int jenkinsBuildNumber
	{
		get
		{
			if (!updatedFromFile) 
			{
				UpdateFromFile();
			}
			return _jenkinsBuildNumber;
		}
	}

	public static string fullVersion
	{
		get
		{
		
		if (!updatedFromFile) 
		{
			UpdateFromFile();
		}
		// Example: a file holding "10203040|3|870" gives "3.870.10203040.59".
		return string.Format("{0}.{1}.{2}.{3}",BaseVersion,jenkinsBuildNumber,buildDate,_VersionNumber);
		}
	}

	public static void SetBuildNumberFromBuildServer(int baseVersion, int buildVersion)
	{
	}

	static void WriteBuildNumber(int baseVersion, int buildNumber)
	{
	}


	private static int currentDateString
	{
		get
		{
			// yyMMddHH fits in Int32, because the largest possible value, 99123123, is below
			// 2,147,483,647.
			return Int32.Parse(string.Format("{0:yyMMddHH}",DateTime.UtcNow));
		}
	}

	private static string buildInfoPath
	{
		get
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Expects "buildDate|baseVersion|buildNumber". With fewer than three fields all values stay 0.
	/// A parse error stops at the failing field, and earlier fields keep their new values.
	/// </summary>
	private static void UpdateFromFile()
	{
		string info = Resources.Load<TextAsset>("AppVersion/build_info").text;

		string[] versionStrs = info.Split('|');
		if (versionStrs.Length >= 3)
		{
			try
			{
				_buildDate = Int32.Parse(versionStrs[0]);
				_baseVersion = Int32.Parse(versionStrs[1]);
				_jenkinsBuildNumber = Int32.Parse(versionStrs[2]);
			}
			catch (Exception e)
			{
				ZENLANIX.Debug.LogError("Bad input: " + e.ToString());
			}
		}

		// Set even after bad input, so the file is never read again.
		updatedFromFile = true;
	}

	static void WriteToInfoFile(int date, int baseVersion, int buildNumber)
	{
	}
}
