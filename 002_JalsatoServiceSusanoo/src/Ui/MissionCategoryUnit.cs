/*
 * Shows one mission entry in an LWF movie clip. The constructor looks up every child clip once by
 * instance name. `initialize` copies a `MissionUnitDetail` into fields and shows, hides or fills
 * the matching clips, then stacks the visible reward rows vertically. Rune and flag graphics are
 * attached under keys built from `_id`, so `Update` and `finalize` detach those keys before the id
 * can change or the view is released. The expected order is constructor, then `initialize` or
 * `Update` as often as needed, then `finalize` last.
 */
using Jalsato.Service.Susanoo.Ui;
using UnityEngine;


namespace Jalsato.Service.Susanoo.Ui
{
	internal class MissionCategoryUnit : ViewBase
	{



		//data
		private int _id;
		private UserData.Data.MissionCategory _missionType;
		private string _missionName;
		private int _progress;
		private bool _clear;
		private string _rewardRuneName1;
		private string _rewardRuneName2;
		/// <summary>
		/// Suffix of the rune graphic name; null means the first rune row is hidden.
		/// </summary>
		private string _rewardRuneLwfName1;
		private string _rewardRuneLwfName2;
		private int _rewardRuneNum1;
		private int _rewardRuneNum2;
		private int _rewardMateria;
		private int _rewardOrb;
		private int _rewardCrystal;
		private string _rewardFlagNameLwf;

		//LWF
		private LWF.Movie	_target;
		private NumDigit3 _numRune1;
		private NumDigit3 _numRune2;
		private LWF.Movie	_mcClear;
		private GaugeBarNoTexture _gaugeBar;
		private NumDigit3 _gaugeNum;
		private LWF.Movie			_mcPercent;
		private LWF.Movie			_mcRune1;
		private LWF.Movie			_mcRune2;
		private LWF.Movie			_targetRune1;
		private LWF.Movie			_targetRune2;
		private LWF.Movie			_mcMateria;
		private LWF.Movie			_mcOrb;
		private LWF.Movie			_mcCrystal;
		private NumDigit8		_numMateria;
		private NumDigit8		_numOrb;
		private NumDigit8		_numCrystal;
		public SubButton			btnInfo;
		public SubButton			btnReward;
		private LWF.Movie			_mcFlag;
		private LWF.Movie			_targetFlag;

		//その他
		public MissionUnitDetail	data;
		/// <summary>
		/// Linkage name that `showEffect` attaches under the "effect" clip.
		/// </summary>
		private string LINKAGE_EFFECT = "_missionCategory_effect";


		/// <summary>
		/// Rune, reward and flag counters are searched inside their own row clips, so each of those
		/// rows must contain its own "num" or "target" child.
		/// </summary>
		public MissionCategoryUnit(LWF.Movie mc) : base(mc)
		{
			_mcClear			= this.mc.SearchMovieInstance("clear", true);
			_gaugeBar			= new GaugeBarNoTexture(this.mc.SearchMovieInstance("gauge", true));
			_gaugeNum			= new NumDigit3(this.mc.SearchMovieInstance("numPercent", true));
			_mcPercent			= this.mc.SearchMovieInstance("percent", true);
			_mcRune1			= this.mc.SearchMovieInstance("rune1", true);
			_mcRune2			= this.mc.SearchMovieInstance("rune2", true);
			_targetRune1		= _mcRune1.SearchMovieInstance("target", true);
			_targetRune2		= _mcRune2.SearchMovieInstance("target", true);
			_numRune1			= new NumDigit3(_mcRune1.SearchMovieInstance("num", true));
			_numRune2			= new NumDigit3(_mcRune2.SearchMovieInstance("num", true));
			_mcMateria			= this.mc.SearchMovieInstance("materia", true);
			_mcOrb				= this.mc.SearchMovieInstance("orb", true);
			_mcCrystal			= this.mc.SearchMovieInstance("crystal", true);
			_numMateria			= new NumDigit8(_mcMateria.SearchMovieInstance("num", true));
			_numOrb				= new NumDigit8(_mcOrb.SearchMovieInstance("num", true));
			_numCrystal			= new NumDigit8(_mcCrystal.SearchMovieInstance("num", true));
			btnInfo				= new SubButton(this.mc.SearchMovieInstance("btnInfo", true));
			btnReward			= new SubButton(this.mc.SearchMovieInstance("btnReward", true));
			_target				= this.mc.SearchMovieInstance("effect", true);
			_mcFlag				= this.mc.SearchMovieInstance("flag", true);
			_targetFlag			= _mcFlag.SearchMovieInstance("target", true);

		}



		public void initialize(MissionUnitDetail data)
		{
			// Stored before the null check, so passing null also clears the held reference.
			this.data	= data;

			//ついでに消去が適応されるように、データがなければ非表示にして終了。
			if (this.data == null) {
				// Null data hides the whole clip and returns before any setter runs, so the fields
				// keep the previous entry's values.
				mc.Visible = false;
				return;
			}
			mc.Visible = true;

			btnInfo.init();
			btnReward.init();

			// Must run before the rune and flag setters, because their attach keys embed `_id`.
			this.setId(data.id);
			this.setMissionType(data.missionType);
			this.setMissionName(data.missionName);
			this.setClear(data.clear, data.missionId);
			this.setProgress(data.progress);
			// A missing rune passes null to the graphic setter, which hides the row; the name and
			// count setters are skipped, so those fields keep earlier values.
			if (data.reward.rune1 != null) {
				this.setRewardRuneLwfName1(data.reward.rune1.lwfName);
				this.setRewardRuneName1(data.reward.rune1.name);
				this.setRewardRuneNum1(data.reward.rune1.number);
			} else {
				this.setRewardRuneLwfName1(null);
			}
			if (data.reward.rune2 != null) {
				this.setRewardRuneLwfName2(data.reward.rune2.lwfName);
				this.setRewardRuneName2(data.reward.rune2.name);
				this.setRewardRuneNum2(data.reward.rune2.number);
			} else {
				this.setRewardRuneLwfName2(null);
			}
			// Each of these hides its row when the amount is zero or negative.
			this.setRewardMateria(data.reward.rewardMateria);
			this.setRewardOrb(data.reward.rewardOrb);
			this.setRewardCrystal(data.reward.rewardCrystal);
			this.setRewardFlagNameLwf(data.reward.rewardFlagNameLwf);

			// Runs last because it reads the `Visible` flags that the setters above just set.
			_updateRewardPosition ();

		}




		public void Update(MissionUnitDetail data)
		{
			// Detaches with the current `_id` before `initialize` may change it; otherwise the old
			// keys could no longer be reached. The flag setter does not detach on its own, so this
			// is where an earlier flag graphic is removed.
			_targetRune1.DetachLWFObject("reward_rune1_"+_id);
			_targetRune2.DetachLWFObject("reward_rune2_"+_id);
			_targetFlag.DetachLWFObject("reward_flag_"+_id);
			this.initialize(data);
		}




		public void	setId(int id)
		{
			_id = id;
		}

		public int	getId()
		{
			return _id;
		}


		public void setMissionType(UserData.Data.MissionCategory value)
		{
			_missionType = value;
		}

		public UserData.Data.MissionCategory getMissionType()
		{
			return _missionType;
		}





		public void	setMissionName(string value)
		{
			_missionName = value;
			setTxt("txtName", value);
		}

		public string getMissionName()
		{
			return _missionName;
		}




		/// <summary>
		/// Clear shows the clear mark and reward button and hides the gauge, percent and info
		/// button; not clear does the reverse.
		/// </summary>
		public void setClear(bool value, uint missionId)
		{
			_clear = value;
			if(value == true){
				_mcClear.Visible			= true;

				_gaugeBar.setVisible(false);
				_gaugeNum.setVisible(false);
				_mcPercent.Visible			= false;

				btnInfo.setVisible(false);
				btnReward.setVisible(true);

				// The effect plays only when user data reports this mission as new.
				if(AnimalMain.Instance.UserData.IsMissionNew (missionId)){
					showEffect ();
				}

			}else{
				_mcClear.Visible			= false;

				_gaugeBar.setVisible(true);
				_gaugeNum.setVisible(true);
				_mcPercent.Visible			= true;

				btnInfo.setVisible(true);
				btnReward.setVisible(false);

			}
		}

		public bool getClear()
		{
			return _clear;
		}




		public void	setProgress(int value)
		{
			_progress = value;

			// Gauge maximum is 100, so progress is treated as a percentage.
			_gaugeBar.setParam(value,100.0f);

			_gaugeNum.setNum(value);
			//進行度に応じて%の位置を動かす
			_mcPercent.x = 40 + ((""+value).Length-1)*12;
		}

		public float getProgress()
		{
			return _progress;
		}





		public void setRewardRuneName1(string value)
		{
			_rewardRuneName1 = value;
			_mcRune1.SetText("txt", value);
		}

		public void	setRewardRuneLwfName1(string value)
		{
			_rewardRuneLwfName1 = value;
			// Detaches any earlier graphic under the same key first, so re-setting does not stack
			// attachments; the name is prefixed with "rune_s.".
			_targetRune1.DetachLWFObject("reward_rune1_"+_id);
			if(value == null){
				_mcRune1.Visible	= false;
			}else{
				_mcRune1.Visible	= true;
				_attachLWF (_targetRune1,"rune_s."+value,"reward_rune1_"+_id);
			}
		}

		public string getRewardRuneName1() {
			return _rewardRuneName1;
		}



		public void setRewardRuneName2(string value)
		{
			_rewardRuneName2 = value;
			_mcRune2.SetText("txt", value);
		}

		public void	setRewardRuneLwfName2(string value)
		{
			_rewardRuneLwfName2 = value;
			// Same rule as rune 1, using its own key.
			_targetRune2.DetachLWFObject("reward_rune2_"+_id);
			if(value == null){
				_mcRune2.Visible	= false;
			}else{
				_mcRune2.Visible	= true;
				_attachLWF (_targetRune2,"rune_s."+value,"reward_rune2_"+_id);
			}
		}

		public string getRewardRuneName2() {
			return _rewardRuneName2;
		}


		//フラグ
		public void	setRewardFlagNameLwf(string value)
		{
			_rewardFlagNameLwf = value;
			// Unlike the rune setters, this does not detach before attaching; the name is prefixed
			// with "flag_m.".
			if(value == null){
				_mcFlag.Visible	= false;
			}else{
				_mcFlag.Visible	= true;
				_attachLWF (_targetFlag,"flag_m."+value,"reward_flag_"+_id);
			}
		}
		public string getRewardFlagNameLwf(){
			return _rewardFlagNameLwf;
		}


		public void setRewardRuneNum1(int value)
		{
			_rewardRuneNum1 = value;
			_numRune1.setNum(value);
		}

		public int getRewardRuneNum1() {
			return _rewardRuneNum1;
		}


		public void setRewardRuneNum2(int value)
		{
			_rewardRuneNum2 = value;
			_numRune2.setNum(value);
		}

		public int getRewardRuneNum2() {
			return _rewardRuneNum2;
		}








		public void	setRewardMateria(int value)
		{
			_rewardMateria = value;
			// Zero or negative hides the row and leaves the counter untouched.
			if(value > 0){
				_mcMateria.Visible	= true;
				_numMateria.setNum(value);
			}else{
				_mcMateria.Visible	= false;
			}
		}

		public float getRewardMateria()
		{
			return _rewardMateria;
		}



		public void	setRewardOrb(int value)
		{
			_rewardOrb = value;
			if(value > 0){
				_mcOrb.Visible	= true;
				_numOrb.setNum(value);
			}else{
				_mcOrb.Visible	= false;
			}
		}

		public float getRewardOrb()
		{
			return _rewardOrb;
		}



		public void	setRewardCrystal(int value)
		{
			_rewardCrystal = value;
			if(value > 0){
				_mcCrystal.Visible	= true;
				_numCrystal.setNum(value);
			}else{
				_mcCrystal.Visible	= false;
			}
		}

		public float getRewardCrystal()
		{
			return _rewardCrystal;
		}




		public void showEffect()
		{
			// Each call attaches a fresh effect movie under the instance name "effect".
			_target.AttachMovie (LINKAGE_EFFECT, "effect");
		}


		//報酬にかかわることの位置調整
		private void _updateRewardPosition()
		{
			// Y position of the first visible reward row.
			float		_basePosY = 179.0f;

			//それぞれとそれぞれの移動量
			ListEx<LWF.Movie>	_mcList = new ListEx<LWF.Movie>(){_mcMateria,_mcOrb,_mcCrystal,_mcRune1,_mcRune2,_mcFlag};
			// Spacing after each row, index-matched to `_mcList`: 35 after currency rows, 85 after
			// rune and flag rows.
			ListEx<float>		_nexPosList = new ListEx<float>(){35.0f,35.0f,35.0f,85.0f,85.0f,85.0f};

			for(int i=0; i<6; i++){

				// Hidden rows neither take a position nor advance `_basePosY`, so visible rows
				// close up. Example: if only orb, rune1 and flag are visible, they land at 179,
				// 214 and 299.
				if(_mcList[i].Visible == false){
					continue;
				}

				_mcList[i].y = _basePosY;

				_basePosY += _nexPosList[i];


			}
		}


		/// <summary>
		/// Detaches the attached graphics using the current `_id`, finalizes the helper objects and
		/// drops references; the view is not usable afterwards.
		/// </summary>
		public override void finalize()
		{

			_mcClear			= null;
			_gaugeBar.finalize();
			_gaugeBar			= null;
			_gaugeNum.finalize();
			_gaugeNum			= null;
			_mcPercent			= null;
			_mcRune1			= null;
			_mcRune2			= null;
			_targetRune1.DetachLWFObject("reward_rune1_"+_id);
			_targetRune2.DetachLWFObject("reward_rune2_"+_id);
			_targetFlag.DetachLWFObject("reward_flag_"+_id);
			_targetRune1		= null;
			_targetRune2		= null;
			_targetFlag			= null;
			_numRune1.finalize();
			_numRune2.finalize();
			_numRune1			= null;
			_numRune2			= null;
			_mcMateria			= null;
			_mcOrb				= null;
			_mcCrystal			= null;
			btnInfo.finalize();
			btnInfo				= null;
			btnReward.finalize();
			btnReward			= null;
			_target				= null;

		}




	}



}
