/*
 * Shows one mission row: category icon, name, clear mark, progress gauge with number, reward
 * icons, and either an info or a reward button. initialize copies a MissionListInfo's detail
 * through the setters, each of which stores a value and updates the matching child movie.
 * MissionList reuses units for other rows, so every setter also hides or replaces what a previous
 * row left behind. MissionList reads data, uses getBtnSize for hit tests and calls press and
 * release to animate the button that matches the clear state.
 */
using UnityEngine;
using LWFProxy = LWF.LWF;
namespace Jalsato.Service.Susanoo.Ui
{
	
	internal class MissionListUnit:ViewBase
	{
		private int _id;
		
		private UserData.Data.MissionCategory _missionType;
		
		private string _missionName;
		
		private int _progress;
		
		private bool _clear;
		
		private string _rewardRuneName1;
		
		private string _rewardRuneName2;
		
		private string _rewardFlagName;
		
		private bool _rewardMateria;
		
		private bool _rewardOrb;
		
		private bool _rewardCrystal;
		
		private LWF.Movie _mcMissionTypeIcon;
		
		private LWF.Movie _mcClear;
		
		private GaugeBarNoTexture _gaugeBar;
		
		private NumDigit3 _gaugeNum;
		
		private LWF.Movie _mcPercent;
		
		private LWF.Movie _mcRune1;
		
		private LWF.Movie _mcRune2;
		
		private LWF.Movie _targetRune1;
		
		private LWF.Movie _targetRune2;
		
		private LWF.Movie _targetFlag;
		
		private LWF.Movie _mcMateria;
		
		private LWF.Movie _mcOrb;
		
		private LWF.Movie _mcCrystal;
		
		private SubButton _btnInfo;
		
		private SubButton _btnReward;
		
		private LWF.Button _btnAreaInfo;
		
		private LWF.Button _btnAreaReward;
		
		/// <summary>
		/// Row this unit currently shows; MissionList reads its detail id and its links.
		/// </summary>
		public MissionListInfo data;
		
		/// <summary>
		/// Finds child movies by instance name once; later calls only show, hide or move them.
		/// </summary>
		public MissionListUnit(LWF.Movie mc):base(mc)
		{
			this._mcMissionTypeIcon = this.mc.SearchMovieInstance("categoryIcon", true);
			this._mcClear = this.mc.SearchMovieInstance("clear", true);
			this._gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gauge", true));
			this._gaugeNum = new NumDigit3(this.mc.SearchMovieInstance("num", true));
			this._mcPercent = this.mc.SearchMovieInstance("percent", true);
			this._mcRune1 = this.mc.SearchMovieInstance("rune1", true);
			this._mcRune2 = this.mc.SearchMovieInstance("rune2", true);
			this._targetRune1 = this._mcRune1.SearchMovieInstance("target", true);
			this._targetRune2 = this._mcRune2.SearchMovieInstance("target", true);
			this._targetFlag = this.mc.SearchMovieInstance("targetFlag", true);
			this._mcMateria = this.mc.SearchMovieInstance("materia", true);
			this._mcOrb = this.mc.SearchMovieInstance("orb", true);
			this._mcCrystal = this.mc.SearchMovieInstance("crystal", true);
			this._btnInfo = new SubButton(this.mc.SearchMovieInstance("btnInfo", true));
			this._btnReward = new SubButton(this.mc.SearchMovieInstance("btnReward", true));
			this._btnAreaInfo = ButtonSearcher.search(this._btnInfo.mc, "btn");
			this._btnAreaReward = ButtonSearcher.search(this._btnReward.mc, "btn");
		}
		
		public void initialize(MissionListInfo data)
		{
			this.data = data;
			this._btnInfo.init();
			this._btnReward.init();
			// Reward movies are named with the id, so the previous row's attachments are detached
			// here with the old _id before setId replaces it. The setters below detach again with
			// the new id.
			this._targetRune1.DetachLWFObject("reward_rune1_" + this._id);
			this._targetRune2.DetachLWFObject("reward_rune2_" + this._id);
			this._targetFlag.DetachLWFObject("reward_flag_" + this._id);
			this.setId(data.detail.id);
			this.setMissionType(data.detail.missionType);
			this.setMissionName(data.detail.missionName);
			this.setClear(data.detail.clear);
			this.setProgress(data.detail.progress);
			if (data.detail.reward.rune1 != null)
			{
				this.setRewardRuneName1(data.detail.reward.rune1.lwfName);
			}
			else
			{
				this.setRewardRuneName1(null);
			}
			if (data.detail.reward.rune2 != null)
			{
				this.setRewardRuneName2(data.detail.reward.rune2.lwfName);
			}
			else
			{
				this.setRewardRuneName2(null);
			}
			this.setRewardFlag(data.detail.reward.rewardFlagNameLwf);
			this.setRewardMateria(data.detail.reward.rewardMateria > 0);
			this.setRewardOrb(data.detail.reward.rewardOrb > 0);
			this.setRewardCrystal(data.detail.reward.rewardCrystal > 0);
			// Runs last because it reads the Visible flags that the reward setters just set.
			this._updateRewardPosition();
			return ;
		}
		
		public void setId(int id)
		{
			this._id = id;
			return ;
		}
		
		public int getId()
		{
			return this._id;
		}
		
		/// <summary>
		/// Building and Battle each pick their own icon frame; any other category shows the soldier
		/// frame.
		/// </summary>
		public void setMissionType(UserData.Data.MissionCategory value)
		{
			this._missionType = value;
			if (value == UserData.Data.MissionCategory.Building)
			{
				this._mcMissionTypeIcon.GotoAndStop("building");
			}
			else if (value == UserData.Data.MissionCategory.Battle)
			{
				this._mcMissionTypeIcon.GotoAndStop("battle");
			}
			else
			{
				this._mcMissionTypeIcon.GotoAndStop("soldier");
			}
			return ;
		}
		
		public UserData.Data.MissionCategory getMissionType()
		{
			return this._missionType;
		}
		
		public void setMissionName(string value)
		{
			this._missionName = value;
			this.setTxt("txtName", value);
			return ;
		}
		
		public string getMissionName()
		{
			return this._missionName;
		}
		
		/// <summary>
		/// Uncleared rows show the info button and cleared rows show the reward button; getBtnSize,
		/// press and release use the same flag to choose between them.
		/// </summary>
		public void setClear(bool value)
		{
			this._clear = value;
			if (value)
			{
				this._mcClear.Visible = true;
				this._btnInfo.setVisible(false);
				this._btnReward.setVisible(true);
			}
			else
			{
				this._mcClear.Visible = false;
				this._btnInfo.setVisible(true);
				this._btnReward.setVisible(false);
			}
			return ;
		}
		
		public bool getClear()
		{
			return this._clear;
		}
		
		public void setProgress(int value)
		{
			this._progress = value;
			this._gaugeBar.setParam(value, 100f);
			this._gaugeNum.setNum(value);
			// Moves the percent sign right by 12 for each extra digit: 5 puts it at 95, 42 at 107
			// and 100 at 119.
			this._mcPercent.x = (float) (95 + ((value + string.Empty).Length - 1) * 12);
			return ;
		}
		
		public int getProgress()
		{
			return this._progress;
		}
		
		/// <summary>
		/// Null hides the rune slot. Otherwise a small rune LWF named by the value is attached,
		/// after the one already there is removed, so repeated calls do not stack.
		/// </summary>
		public void setRewardRuneName1(string value)
		{
			this._rewardRuneName1 = value;
			this._targetRune1.DetachLWFObject("reward_rune1_" + this._id);
			if (value == null)
			{
				this._mcRune1.Visible = false;
			}
			else
			{
				this._mcRune1.Visible = true;
				this._attachLWF(this._targetRune1, "rune_s." + value, "reward_rune1_" + this._id, null, false);
			}
			return ;
		}
		
		public string getRewardRuneName1()
		{
			return this._rewardRuneName1;
		}
		
		/// <summary>
		/// Works like setRewardRuneName1, for the second rune slot.
		/// </summary>
		public void setRewardRuneName2(string value)
		{
			this._rewardRuneName2 = value;
			this._targetRune2.DetachLWFObject("reward_rune2_" + this._id);
			if (value == null)
			{
				this._mcRune2.Visible = false;
			}
			else
			{
				this._mcRune2.Visible = true;
				this._attachLWF(this._targetRune2, "rune_s." + value, "reward_rune2_" + this._id, null, false);
			}
			return ;
		}
		
		public string getRewardRuneName2()
		{
			return this._rewardRuneName2;
		}
		
		/// <summary>
		/// Works like the rune setters, except that the attach target itself is hidden or shown.
		/// </summary>
		public void setRewardFlag(string value)
		{
			this._rewardFlagName = value;
			this._targetFlag.DetachLWFObject("reward_flag_" + this._id);
			if (value == null)
			{
				this._targetFlag.Visible = false;
			}
			else
			{
				this._targetFlag.Visible = true;
				this._attachLWF(this._targetFlag, "flag_m." + value, "reward_flag_" + this._id, null, false);
			}
			return ;
		}
		
		public string getRewardFlagName()
		{
			return this._rewardFlagName;
		}
		
		/// <summary>
		/// Visibility of the materia, orb and crystal icons feeds _updateRewardPosition.
		/// </summary>
		public void setRewardMateria(bool value)
		{
			this._rewardMateria = value;
			if (value)
			{
				this._mcMateria.Visible = true;
			}
			else
			{
				this._mcMateria.Visible = false;
			}
			return ;
		}
		
		public bool getRewardMateria()
		{
			return this._rewardMateria;
		}
		
		public void setRewardOrb(bool value)
		{
			this._rewardOrb = value;
			if (value)
			{
				this._mcOrb.Visible = true;
			}
			else
			{
				this._mcOrb.Visible = false;
			}
			return ;
		}
		
		public bool getRewardOrb()
		{
			return this._rewardOrb;
		}
		
		public void setRewardCrystal(bool value)
		{
			this._rewardCrystal = value;
			if (value)
			{
				this._mcCrystal.Visible = true;
			}
			else
			{
				this._mcCrystal.Visible = false;
			}
			return ;
		}
		
		public bool getRewardCrystal()
		{
			return this._rewardCrystal;
		}
		
		/// <summary>
		/// Packs the shown reward icons left to right from x 392: each rune slot takes 77, and the
		/// flag, materia, orb and crystal take 35 each. With rune1 and orb shown, rune1 goes to 392
		/// and orb to 469. Hidden icons keep their old x.
		/// </summary>
		private void _updateRewardPosition()
		{
			float num = 392f;
			ListEx<LWF.Movie> listEx = new ListEx<LWF.Movie>
			{
				this._mcRune1,
				this._mcRune2,
				this._targetFlag,
				this._mcMateria,
				this._mcOrb,
				this._mcCrystal
			};
			ListEx<float> listEx2 = new ListEx<float>
			{
				77f,
				77f,
				35f,
				35f,
				35f,
				35f
			};
			for (int i = 0; i < 6; i++)
			{
				if (listEx[i].Visible)
				{
					listEx[i].x = num;
					num = num + listEx2[i];
				}
			}
			return ;
		}
		
		/// <summary>
		/// Returns the active button's rectangle in the coordinates of the unit's parent, as unit
		/// position plus button position. It is 136 by 50 for the reward button and 50 by 50 for
		/// the info button; MissionList adds the scroll and touch offsets.
		/// </summary>
		public SizeData getBtnSize()
		{
			float minX;
			float maxX;
			float minY;
			float maxY;
			if (this._clear)
			{
				minX = this.mc.x + this._btnReward.mc.x;
				maxX = this.mc.x + this._btnReward.mc.x + 136f;
				minY = this.mc.y + this._btnReward.mc.y;
				maxY = this.mc.y + this._btnReward.mc.y + 50f;
			}
			else
			{
				minX = this.mc.x + this._btnInfo.mc.x;
				maxX = this.mc.x + this._btnInfo.mc.x + 50f;
				minY = this.mc.y + this._btnInfo.mc.y;
				maxY = this.mc.y + this._btnInfo.mc.y + 50f;
			}
			return new SizeData(minX, maxX, minY, maxY);
		}
		
		/// <summary>
		/// Plays the press frame on whichever button the clear state shows; release mirrors it.
		/// </summary>
		public void press()
		{
			if (this._clear)
			{
				this._btnReward.mc.GotoAndPlay("press");
			}
			else
			{
				this._btnInfo.mc.GotoAndPlay("press");
			}
			return ;
		}
		
		public void release()
		{
			if (this._clear)
			{
				this._btnReward.mc.GotoAndPlay("release");
			}
			else
			{
				this._btnInfo.mc.GotoAndPlay("release");
			}
			return ;
		}
		
		/// <summary>
		/// Detaches the reward LWFs while _id and the targets are still set, then finalizes the
		/// child views and drops references before ViewBase.
		/// </summary>
		public override void finalize()
		{
			this._mcMissionTypeIcon = null;
			this._mcClear = null;
			this._gaugeBar.finalize();
			this._gaugeBar = null;
			this._gaugeNum.finalize();
			this._gaugeNum = null;
			this._mcPercent = null;
			this._mcRune1 = null;
			this._mcRune2 = null;
			this._targetRune1.DetachLWFObject("reward_rune1_" + this._id);
			this._targetRune2.DetachLWFObject("reward_rune2_" + this._id);
			this._targetRune1 = null;
			this._targetRune2 = null;
			this._targetFlag.DetachLWFObject("reward_flag_" + this._id);
			this._targetFlag = null;
			this._mcMateria = null;
			this._mcOrb = null;
			this._mcCrystal = null;
			this._btnInfo.finalize();
			this._btnInfo = null;
			this._btnReward.finalize();
			this._btnReward = null;
			this._btnAreaInfo = null;
			this._btnAreaReward = null;
			base.finalize();
			return ;
		}
	}
}
