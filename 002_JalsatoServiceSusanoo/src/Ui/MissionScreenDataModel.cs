/*
 * Plain data holders for the mission screen. `MissionUnitDetail` describes one entry, and its
 * rewards are bundled in `MissionRewardInfo` with up to two `MissionRuneData`. `MissionListInfo`
 * and `MissionConditions` carry public prev/next links and a `y` value for list layout, while
 * `MissionDetailInfo` groups a name, reward and condition list. Properties with private setters
 * are fixed by their constructors, but the link and `y` fields stay writable.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	//素のデータ	-----------------
	public class MissionUnitDetail
	{
		
		/// <summary>
		/// Used by `MissionCategoryUnit` as the suffix of its attach keys.
		/// </summary>
		public int					id;
		/// <summary>
		/// Passed to `IsMissionNew` to decide whether the clear effect plays.
		/// </summary>
		public uint					missionId;
		public UserData.Data.MissionCategory		missionType;
		public string				missionName;
		/// <summary>
		/// Displayed against a maximum of 100, so it is treated as a percentage.
		/// </summary>
		public int					progress;
		public bool					clear;

		public MissionRewardInfo	reward;
		
		public MissionUnitDetail(int id, uint missionId, UserData.Data.MissionCategory missionType, string missionName, int progress, bool clear, MissionRuneData rune1, MissionRuneData rune2, int rewardMateria, int rewardOrb, int rewardCrystal, string rewardFlagNameLwf)
		{
			this.id					= id;
			this.missionId			= missionId;
			this.missionType		= missionType;
			this.missionName		= missionName;
			this.progress			= progress;
			this.clear				= clear;
			// Either rune may be null, which hides that rune row; a null flag name hides the flag
			// row.
			this.reward				= new MissionRewardInfo(rune1, rune2, rewardMateria, rewardOrb, rewardCrystal, rewardFlagNameLwf);
		}


	}


	public class MissionRewardInfo{

		public MissionRuneData	rune1{ get; private set;}
		public MissionRuneData	rune2{ get; private set;}
		public int				rewardMateria{ get; private set;}
		public int				rewardOrb{ get; private set;}
		public int				rewardCrystal{ get; private set;}
		/// <summary>
		/// Suffix appended to "flag_m." to form the flag graphic name.
		/// </summary>
		public string			rewardFlagNameLwf{ get; private set;}

		public MissionRewardInfo (MissionRuneData rune1,MissionRuneData rune2,int rewardMateria,int rewardOrb,int rewardCrystal,string rewardFlagNameLwf)
		{
			this.rune1				= rune1;
			this.rune2				= rune2;
			this.rewardMateria		= rewardMateria;
			this.rewardOrb			= rewardOrb;
			this.rewardCrystal		= rewardCrystal;
			this.rewardFlagNameLwf	= rewardFlagNameLwf;
		}
	}

	public class MissionRuneData
	{
		public string	name{ get; private set;}
		/// <summary>
		/// Suffix appended to "rune_s." to form the rune graphic name.
		/// </summary>
		public string	lwfName{ get; private set;}
		public int		number{ get; private set;}

		public MissionRuneData (string name, string lwfName, int number)
		{
			this.name		= name;
			this.lwfName	= lwfName;
			this.number	= number;
		}
	}





	//一覧用	-----------------
	public class MissionListInfo
	{

		public MissionUnitDetail	detail{ get; private set;}

		/// <summary>
		/// Not set by the constructor; they stay null until a caller links neighbouring entries.
		/// </summary>
		public MissionListInfo prev;
		public MissionListInfo next;

		/// <summary>
		/// Layout position that a caller assigns.
		/// </summary>
		public float				y;

		public MissionListInfo(MissionUnitDetail detail)
		{
			this.detail = detail;
		}
	}






	//詳細情報		-----------------
	public class MissionDetailInfo{

		public string					missionName{ get; private set;}
		public MissionRewardInfo		rewardInfo{ get; private set;}
		public ListEx<MissionConditions>conditionList{ get; private set;}



		public MissionDetailInfo(string missionName, MissionRewardInfo rewardInfo, ListEx<MissionConditions> conditionList)
		{
			this.missionName	= missionName;
			this.rewardInfo		= rewardInfo;
			this.conditionList	= conditionList;
		}

	}

	public class MissionConditions{
		
		public MissionConditions prev;
		public MissionConditions next;
		public float y;

		public string	text{ get; private set;}
		/// <summary>
		/// Current and target counts for the condition; nothing here checks that `now` stays at or
		/// below `max`.
		/// </summary>
		public int		now{ get; private set;}
		public int		max{ get; private set;}
		public bool			clear{ get; private set;}

		public MissionConditions(string text, int now, int max, bool clear){
			this.text		= text;
			this.now		= now;
			this.max		= max;
			this.clear		= clear;
		}
	}


}
