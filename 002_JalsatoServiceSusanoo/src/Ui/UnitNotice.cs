/*
 * One row of a notice list, laid out as plain text, text with icon, banner, downloaded web-ad
 * banner, or a yes/no invitation carrying lobby, stage and host data. The constructor looks up
 * optional parts only when the row movie contains them, so which init and getters work depends on
 * the movie. The size getters return button rectangles in the parent's coordinates. The
 * press/release methods only play frame labels, and the other getters return what init stored.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	class UnitNotice : ViewBase
	{
		/// <summary>
		/// Names of the text fields written through setTxt.
		/// </summary>
		private string TXT_comment = "txtComment";
		private string TXT_title = "txtTitle";
		LWF.Movie _btnMc;
		LWF.Button _btn;
		LWF.Movie _btnInfo;
		LWF.Movie _newMc;
		DateView _dateView;
		LWF.Movie _targetIcon;
		LWF.Movie _targetBanner;
		LWF.Movie _btnMcBanner;
		LWF.Button _btnBanner;
		
		LWF.Movie _btnYes;
		LWF.Movie _btnNo;
		
		LWF.Movie _btnMcYes;
		LWF.Button _innerBtnYes;
		
		LWF.Movie _btnMcNo;
		LWF.Button _innerBtnNo;

		int _id;
		string _type;
		bool _hasDetail;
		string _urlString;
		ulong _lobbyId;
		uint _stageId;
		ulong _noticeId;

		string _multiplayHost;

		string _imgUrl;

		public UnitNotice(LWF.Movie mc) : base(mc)
		{
			_btnMc = this.mc.SearchMovieInstance("btnMc");
			_btn = ButtonSearcher.search(_btnMc, "btn");
			_btnInfo = this.mc.SearchMovieInstance("btnInfo");
			_newMc = this.mc.SearchMovieInstance("newMc");
			_dateView = new DateView(this.mc.SearchMovieInstance("dateView"));
			
			// Optional parts stay null when the row movie lacks them; finalize and the banner, yes
			// and no size getters test for that null.
			if(this.mc.SearchMovieInstance("targetIcon") != null)
			{
				_targetIcon = this.mc.SearchMovieInstance("targetIcon");
			}
			if(this.mc.SearchMovieInstance("targetBanner") != null)
			{
				_targetBanner = this.mc.SearchMovieInstance("targetBanner");
			}
			
			if(this.mc.SearchMovieInstance("btnMcBanner") != null)
			{
				_btnMcBanner = this.mc.SearchMovieInstance("btnMcBanner");
				_btnBanner = ButtonSearcher.search(_btnMcBanner, "btn");
			}
			
			// The yes and no groups are keyed on btnYes/btnNo, but their hit areas come from the
			// separate btnMcYes/btnMcNo movies.
			if(this.mc.SearchMovieInstance("btnYes") != null)
			{
				_btnYes = this.mc.SearchMovieInstance("btnYes");
				_btnMcYes = this.mc.SearchMovieInstance("btnMcYes");
				_innerBtnYes = ButtonSearcher.search(_btnMcYes, "btn");
			}
			
			if(this.mc.SearchMovieInstance("btnNo") != null)
			{
				_btnNo = this.mc.SearchMovieInstance("btnNo");
				_btnMcNo = this.mc.SearchMovieInstance("btnMcNo");
				_innerBtnNo = ButtonSearcher.search(_btnMcNo, "btn");
			}
		}

		/// <summary>
		/// _hasDetail and _urlString are stored only when hasDetail is true. Otherwise the info
		/// button is hidden and both keep their earlier values.
		/// </summary>
		public void initText(int id, string type, string title, string comment, int numYear, int numMonth,int numDay, bool isNew, bool hasDetail, string urlString)
		{
			_id = id;
			_type = type;
			
			if(hasDetail)
			{
				_btnInfo.GotoAndStop("def");
				_hasDetail = hasDetail;
				_urlString = urlString;
			}else
			{
				_btnInfo.SetVisible(false);
			}
			
			setTxt(TXT_title, title);
			setTxt(TXT_comment, comment);
			_dateView.setDate(numYear, numMonth, numDay);
			_btnInfo.GotoAndStop("def");
			
			_newMc.SetVisible(isNew);
		}
		
		public void initIcon(int id, string type, string title, string comment, int numYear, int numMonth,int numDay, bool isNew, string iconLinkage, bool hasDetail, string urlString)
		{
			_id = id;
			_type = type;
			
			if(hasDetail)
			{
				_btnInfo.GotoAndStop("def");
				_hasDetail = hasDetail;
				_urlString = urlString;
			}else
			{
				_btnInfo.SetVisible(false);
			}
			
			setTxt(TXT_title, title);
			setTxt(TXT_comment, comment);
			_dateView.setDate(numYear, numMonth, numDay);
			_btnInfo.GotoAndStop("def");
			
			_attachLWF(_targetIcon, iconLinkage, "icon");
			_newMc.SetVisible(isNew);
		}
		
		/// <summary>
		/// Banner rows store hasDetail and the URL in every case and set no title or comment text.
		/// </summary>
		public void initBanner(int id, string type,int numYear, int numMonth,int numDay, bool isNew, string bannerLinkage, bool hasDetail, string urlString)
		{
			_id = id;
			_type = type;
			_hasDetail = hasDetail;
			
			if(hasDetail)
			{
				_btnInfo.GotoAndStop("def");
			}else
			{
				_btnInfo.SetVisible(false);
			}
			
			_urlString = urlString;
			
			_dateView.setDate(numYear, numMonth, numDay);
			_btnInfo.GotoAndStop("def");
			
			_attachLWF(_targetBanner, bannerLinkage, "banner");
			_newMc.SetVisible(isNew);
		}
		
		public void initJalsatoWebAdd(int id, string type,int numYear, int numMonth,int numDay, bool isNew, string bannerLinkage, bool hasDetail, string urlString, string imgUrl)
		{
			_id = id;
			_type = type;
			_hasDetail = hasDetail;
			
			if(hasDetail)
			{
				_btnInfo.GotoAndStop("def");
			}else
			{
				_btnInfo.SetVisible(false);
			}
			
			_urlString = urlString;
			_imgUrl = imgUrl;
			
			_dateView.setDate(numYear, numMonth, numDay);
			_btnInfo.GotoAndStop("def");
			
			
			
			// The same "linkage:id" key names both the attached banner and the image download;
			// linkage "ad" with id 5 uses "ad:5" for both, so rows with different ids use
			// different keys.
			_attachLWF(_targetBanner, bannerLinkage + ":" + id, "banner");
			ImgDownloader.SharedInstance().DownloadImage(bannerLinkage + ":" + id, imgUrl);
			
			_newMc.SetVisible(isNew);
		}
		
		/// <summary>
		/// Needs a row movie that has btnYes and btnNo, since both are played here without a null
		/// check. The info button is always hidden.
		/// </summary>
		public void initYesNo(ulong noticeId, int id, string type, string title, string comment, int numYear, int numMonth,int numDay, bool isNew, ulong lobbyId, uint stageId, string multiplayHost)
		{
			_noticeId = noticeId;
			_id = id;
			_type = type;
			_lobbyId = lobbyId;
			_stageId = stageId;
			_multiplayHost = multiplayHost;
			
			setTxt(TXT_title, title);
			setTxt(TXT_comment, comment);
			
			_dateView.setDate(numYear, numMonth, numDay);
			
			_btnInfo.SetVisible(false);
			
			_newMc.Visible = isNew;
			
			_btnNo.GotoAndStop("def");
			_btnYes.GotoAndStop("def");
		}
		
		/// <summary>
		/// The row and button-movie offsets plus the inner button size times the button movie's
		/// scale: mc.x 10, _btnMc.x 20, width 50 and scaleX 2 give left 30 and right 130.
		/// </summary>
		public SizeData getBtnInfoSize()
		{
			float left = mc.x + _btnMc.x;
			float right = mc.x + _btnMc.x + _btn.width * _btnMc.scaleX;
			float top = mc.y + _btnMc.y;
			float bottom = mc.y + _btnMc.y + _btn.height * _btnMc.scaleY;
			SizeData size = new SizeData(left, right, top, bottom);
			return size;
		}
		/// <summary>
		/// This getter and the yes/no getters below use the same computation and return null when
		/// the row lacks that button.
		/// </summary>
		public SizeData getBannerSize()
		{
			if(_btnMcBanner == null)
			{
				return null;
			}
			float left = mc.x + _btnMcBanner.x;
			float right = mc.x + _btnMcBanner.x + _btnBanner.width * _btnMcBanner.scaleX;
			float top = mc.y + _btnMcBanner.y;
			float bottom = mc.y + _btnMcBanner.y + _btnBanner.height * _btnMcBanner.scaleY;
			SizeData size = new SizeData(left, right, top, bottom);
			return size;
		}
		
		public SizeData getBtnYesSize()
		{
			if(_btnMcYes == null)
			{
				return null;
			}
			float left = mc.x + _btnMcYes.x;
			float right = mc.x + _btnMcYes.x + _innerBtnYes.width * _btnMcYes.scaleX;
			float top = mc.y + _btnMcYes.y;
			float bottom = mc.y + _btnMcYes.y + _innerBtnYes.height * _btnMcYes.scaleY;
			SizeData size = new SizeData(left, right, top, bottom);
			return size;
		}
		
		public SizeData getBtnNoSize()
		{
			if(_btnMcNo == null)
			{
				return null;
			}
			float left = mc.x + _btnMcNo.x;
			float right = mc.x + _btnMcNo.x + _innerBtnNo.width * _btnMcNo.scaleX;
			float top = mc.y + _btnMcNo.y;
			float bottom = mc.y + _btnMcNo.y + _innerBtnNo.height * _btnMcNo.scaleY;
			SizeData size = new SizeData(left, right, top, bottom);
			return size;
		}
		
		/// <summary>
		/// Only plays the "press" frame label; deciding when a press happened is left to the
		/// caller.
		/// </summary>
		public void pressYes()
		{
			_btnYes.GotoAndPlay("press");
		}
		
		public void releaseYes()
		{
			_btnYes.GotoAndPlay("release");
		}
		
		public void pressNo()
		{
			_btnNo.GotoAndPlay("press");
		}
		
		public void releaseNo()
		{
			_btnNo.GotoAndPlay("release");
		}
		
		public void pressInfo()
		{
			_btnInfo.GotoAndPlay("press");
		}
		
		public void releaseInfo()
		{
			_btnInfo.GotoAndPlay("release");
		}
		
		public int getID()
		{
			return _id;
		}

		public string getUrlString()
		{
			return _urlString;
		}
		
		public bool getHasDetail()
		{
			return _hasDetail;
		}
		
		public ulong getLobbyId()
		{
			return _lobbyId;
		}
		
		public uint getStageId()
		{
			return _stageId;
		}
		
		public ulong getNoticeId()
		{
			return _noticeId;
		}

		public string getMultiplayHost()
		{
			return _multiplayHost;
		}

		/// <summary>
		/// True only when the type passed to init equals "jalsatoWebAd" exactly.
		/// </summary>
		public bool isJalsatoWebAd()
		{
			return _type == "jalsatoWebAd";
		}
		/// <summary>
		/// Stops the animated parts and detaches the icon and banner under the names used when
		/// attaching them. Optional parts are released only if they were found.
		/// </summary>
		override public void finalize()
		{
			_btn = null;
			_btnMc = null;
			_btnInfo.Stop();
			_btnInfo = null;
			_newMc = null;
			_dateView.finalize();
			_dateView = null;
			
			if(_targetIcon != null)
			{
				_targetIcon.DetachLWFObject("icon");
				_targetIcon = null;
			}
			if(_targetBanner != null)
			{
				_targetBanner.DetachLWFObject("banner");
				_targetBanner = null;
			}
			if(_btnMcBanner != null)
			{
				_btnBanner = null;
				_btnMcBanner = null;
			}
			
			if(_btnYes != null)
			{
				_innerBtnYes = null;
				_btnMcYes = null;
				_btnYes.Stop();
				_btnYes = null;
			}
			
			if(_btnNo != null)
			{
				_innerBtnNo = null;
				_btnMcNo = null;
				_btnNo.Stop();
				_btnNo = null;
			}
			
			base.finalize();
		}
	}
}
