/*
 * Shows a scrollable chat list whose rows are pooled movie units, laid out over a doubly linked
 * list of ChatData sorted top to bottom. Each message is first measured off-screen to get its
 * height. Its y is then the sum of the earlier heights plus DISTANCE gaps. _checkShowcaseVisible
 * keeps units only for messages that overlap the visible window, reusing hidden units from a pool.
 * Touch handling on _btnBase tells a tap or long hold on a row's button apart from a drag, moves
 * the _target container within clamped bounds, and lets a released drag coast with decaying speed.
 */
using System;
using System.Collections.Generic;
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	public class UnionChat : ViewBase
	{
		/// <summary>
		/// One chat message plus its layout state; prev and next link neighbours in _dataList
		/// order, and y and height place it inside the scrolling container.
		/// </summary>
		public class ChatData
		{
			public string id { get; private set; }
			public int unitType { get; private set; }
			public string userName { get; private set; }
			public string leagueIconName { get; private set; }
			public bool isSelf { get; private set; }
			public int textType { get; private set; }
			public string text { get; private set; }
			public long time;
			public long serial { get; private set; }
			public uint gaugeCurrent;
			public uint gaugeMax;
			public bool isValid;
			/// <summary>
			/// Set whenever the list is relinked; null at either end of the list.
			/// </summary>
			public ChatData prev;
			public ChatData next;
			/// <summary>
			/// Offset of the message's top from the first message's top, in container units; 0 for
			/// the first message.
			/// </summary>
			public float y;
			/// <summary>
			/// Measured rendered height, filled in by _calcDataHeight before the message is laid
			/// out.
			/// </summary>
			public float height;

			public ChatData(string id,int unitType,string userName,string leagueIconName,bool isSelf,int textType,string text,long time,long serial = 0,uint gaugeCurrent = 0,uint gaugeMax = 0,bool isValid = true)
			{
				this.id = id;
				this.unitType = unitType;
				this.userName = userName;
				this.leagueIconName = leagueIconName;
				this.isSelf = isSelf;
				this.textType = textType;
				this.text = text;
				this.time = time;
				this.serial = serial;
				this.gaugeCurrent = gaugeCurrent;
				this.gaugeMax = gaugeMax;
				this.isValid = isValid;
			}
		}

		private LWF.Button _btnTxtInput;
		private SubButton _btnInfo;
		private SubButton _btnSubmit;
		private Movie _targetUnionFlag;
		private LWF.Button _btnBase;
		private Movie _scrollMaskSet;
		private Movie _target;
		private UnionChatUnit _nowBtn;

		private PaperEdgeRow _paperEdge;
		private ScrollBarRow _scrollBar;

		/// <summary>
		/// Lowest allowed _target.y is -_btnsH; recomputed by _update only when the content is
		/// taller than the window.
		/// </summary>
		private float _btnsH;
		/// <summary>
		/// Bottom of the last message (its y plus height), or 0 when there are no messages.
		/// </summary>
		private float _sumHeight;

		private float _firstX;
		private float _firstY;
		/// <summary>
		/// Touch y at the previous scroll step; each step moves _target by the difference from it.
		/// </summary>
		private float _beforeY;
		/// <summary>
		/// _target.y at the previous scroll step, used to report the move actually applied after
		/// clamping to the paper edge.
		/// </summary>
		private float _beforeTargetY;
		/// <summary>
		/// Per-frame fling speed, taken from the last sampled finger movement and decayed in
		/// _lastMoveSwipe.
		/// </summary>
		private float _movePower;
		/// <summary>
		/// True while a row button is held down during the current gesture.
		/// </summary>
		private bool _isPressBtn;
		private bool _isMustSwipe;
		/// <summary>
		/// Once a row button has been pressed in a gesture, scrolling stays frozen until the
		/// gesture ends.
		/// </summary>
		private bool _anyPressed;
		/// <summary>
		/// Global position of _scrollMaskSet in touch units, subtracted from touches to get
		/// coordinates local to the mask.
		/// </summary>
		private Point _offset;

		private bool _isTablet;
		private float _scale;
		private float _width;
		private float _height;

		/// <summary>
		/// Nonzero while the gesture is still undecided between tap and drag, and then holds the
		/// press time; set to 0 once it is decided.
		/// </summary>
		private float _t0;
		private float _t1;
		/// <summary>
		/// Two most recent touch samples; _pY1-_pY0 becomes the fling speed on release.
		/// </summary>
		private float _pX0;
		private float _pY0;
		private float _pX1;
		private float _pY1;

		private string LINKAGE_UNIT = "_unionChat_unit_unit";
		private float DISTANCE = 10.0f;
		private float DEF_H = 640.0f;
		/// <summary>
		/// _target.y when scrolled fully to the top; a message's position in the window is data.y +
		/// _target.y - TARGET_Y.
		/// </summary>
		private float TARGET_Y = 75.0f;
		/// <summary>
		/// Height of the visible window; grown in the constructor by the extra screen height.
		/// </summary>
		private float SHOW_AREA_H = 430.0f;

		/// <summary>
		/// Messages sorted by ascending y, so _checkShowcaseVisible can binary-search them.
		/// </summary>
		public ListEx<ChatData> _dataList;
		/// <summary>
		/// Units now shown, kept in the same order as their messages.
		/// </summary>
		private ListEx<UnionChatUnit> _visibleUnitList;
		/// <summary>
		/// Hidden units waiting for reuse; taken from the end.
		/// </summary>
		private ListEx<UnionChatUnit> _restUnitList;
		/// <summary>
		/// Holds only messages that currently have a shown unit; messages scrolled out are removed.
		/// </summary>
		private Dictionary<ChatData,UnionChatUnit> _data2unit;

		public UnionChat(Movie mc,float width,float height,bool isTablet) : base(mc)
		{
			_targetUnionFlag = this.mc.SearchMovieInstance("targetUnionFlag",true);

			_btnTxtInput = ButtonSearcher.search(this.mc,"btnTxtInput");
			_btnInfo = new SubButton(this.mc.SearchMovieInstance("btnInfo",true));
			_btnSubmit = new SubButton(this.mc.SearchMovieInstance("btnSubmit",true));

			_isTablet = isTablet;
			_scale = isTablet ? 1.5f : 1.0f;
			_width = width;
			_height = height;
			// Extra screen height in design units. Example: phone height 740 gives (740-640)/1 =
			// 100; tablet height 1110 gives (1110-960)/1.5 = 100.
			float diff = (_height-DEF_H*_scale)/_scale;

			Movie btnBase = this.mc.SearchMovieInstance("btnBase",true);
			_btnBase = ButtonSearcher.search(btnBase,"btn");
			_scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet",true);
			_target = _scrollMaskSet.SearchMovieInstance("target",true);


			_paperEdge = new PaperEdgeRow(_scrollMaskSet.SearchMovieInstance("paperEdge",true),new ListEx<float>(){332.7f,332.7f,332.7f,332.7f},new ListEx<float>(){332.7f,332.7f,332.7f,332.7f},1330.8f);
			_scrollBar = new ScrollBarRow(this.mc.SearchMovieInstance("scrollBar",true),433.2f,DISTANCE);

			Movie rollUnder = this.mc.SearchMovieInstance("rollUnder",true);
			rollUnder.y += diff;
			Movie mask = _scrollMaskSet.SearchMovieInstance("mask",true);
			// Each stretched part is scaled so its base height grows by exactly diff, e.g. the
			// mask goes from 449.55 to 549.55 when diff is 100.
			mask.scaleY *= (449.55f+diff)/449.55f;
			Movie paperCenter = this.mc.SearchMovieInstance("paperCenter",true);
			paperCenter.scaleY *= (430.0f+diff)/430.0f;
			_scrollBar.setScaleY((433.2f+diff)/433.2f);
			btnBase.scaleY *= (450.95f+diff)/450.95f;
			SHOW_AREA_H += diff;

			_data2unit = new Dictionary<ChatData,UnionChatUnit>();
		}

		/// <summary>
		/// Resets the view for a union and lays out dataList. With a null unionName the name is
		/// cleared and the info and submit buttons are disabled, while the text input gets no
		/// handler.
		/// </summary>
		public void initialize(string unionName,string unionFlag,ListEx<ChatData> dataList)
		{
			_data2unit = new Dictionary<ChatData,UnionChatUnit>();

			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnTxtInput.ClearEH(LwfButtonEvent.PRESS);
			_btnInfo.ClearEH(LwfButtonEvent.PRESS);
			_btnSubmit.ClearEH(LwfButtonEvent.PRESS);
			_targetUnionFlag.DetachLWFObject("flag");
			// Must run while the old unit lists still exist, since it counts their slots to know
			// which "unit" names to detach.
			_detachUnits();
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);

			UnionChat self = this;

			_sumHeight = 0.0f;
			_dataList = dataList;
			_visibleUnitList = new ListEx<UnionChatUnit>();
			_restUnitList = new ListEx<UnionChatUnit>();

			if(unionName == null)
			{
				setTxt("txtUnionName",string.Empty);
				_btnInfo.disable();
				_btnSubmit.disable();
			}
			else
			{
				setTxt("txtUnionName",unionName);
				_attachLWF(_targetUnionFlag,"flag_s."+unionFlag,"flag");
				_btnTxtInput.AddEH(LwfButtonEvent.PRESS,()=>self.DispatchE("PUSH_TXT_INPUT_UnionChatEvent"));
				_btnInfo.init();
				_btnInfo.AddEH(SubButton.PRESS,()=>self.DispatchE("PUSH_INFO_UnionChatEvent"));
				_btnSubmit.init();
				_btnSubmit.AddEH(SubButton.PRESS,()=>self.DispatchEventE("SUBMIT_TXT_UnionChatEvent",getTxtInput()));
			}

			// Runs only once every message has been measured; links neighbours, stacks the y
			// values, and attaches units for messages overlapping the window at the top scroll
			// position.
			_calcDataListHeight(_dataList,()=>{
				int len = _dataList.Length;
				for(int i=0;i<len;i++)
				{
					ChatData data = self._dataList[i];
					if(i-1 >= 0)
					{
						data.prev = self._dataList[i-1];
					}
					else
					{
						self._dataList[i].prev = null;
					}
					if(i+1 < self._dataList.Length)
					{
						self._dataList[i].next = self._dataList[i+1];
					}
					else
					{
						self._dataList[i].next = null;
					}
					if(i == 0)
					{
						data.y = 0.0f;
					}
					else
					{
						// Example: heights 50 and 80 with DISTANCE 10 give y values 0, 60, 150.
						data.y = self._dataList[i-1].y+self._dataList[i-1].height+self.DISTANCE;
					}
					float stY = data.y;
					float edY = data.y+data.height+self.DISTANCE;
					if(!(edY < 0 || SHOW_AREA_H < stY))
					{
						_target.AttachMovie(self.LINKAGE_UNIT,"unit"+self._visibleUnitList.Length,-1,false,null,(a)=>{
							UnionChatUnit unit = new UnionChatUnit(a);
							unit.initialize(data,null);
							self._data2unit[data] = unit;
							unit.setY(data.y);
							self._visibleUnitList.Add(unit);
						});
					}
				}
				self._update();
				self._setSwipe();
			});
			// With an empty list _calcDataListHeight never calls back, so the scroll state must be
			// set up here.
			if(_dataList.Length == 0)
			{
				self._update();
				self._setSwipe();
			}
		}

		// Detaches the rows of an earlier initialize, named by their slot index.
		private void _detachUnits()
		{
			// Both lists are null before the first initialize, so there is nothing to detach then.
			if(_visibleUnitList != null && _restUnitList != null)
			{
				int len = _visibleUnitList.Length+_restUnitList.Length;
				for(int i=0;i<len;i++)
				{
					_target.DetachMovie("unit"+i);
				}
			}
		}

		/// <summary>
		/// Same layout path as initialize, but without union name, flag or info button; text input
		/// and submit are still wired.
		/// </summary>
		public void initBattleResultChat(ListEx<ChatData> dataList)
		{
			_data2unit = new Dictionary<ChatData,UnionChatUnit>();
			_detachUnits();
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnTxtInput.ClearEH(LwfButtonEvent.PRESS);
			_btnInfo.ClearEH(LwfButtonEvent.PRESS);
			_btnSubmit.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);

			UnionChat self = this;

			_sumHeight = 0.0f;
			_dataList = dataList;
			_visibleUnitList = new ListEx<UnionChatUnit>();
			_restUnitList = new ListEx<UnionChatUnit>();

			setTxt("txtUnionName",string.Empty);
			_btnInfo.disable();
			_btnInfo.setVisible(false);
			_btnSubmit.init();
			_btnTxtInput.AddEH(LwfButtonEvent.PRESS,()=>self.DispatchE("PUSH_TXT_INPUT_UnionChatEvent"));
			_btnSubmit.AddEH(SubButton.PRESS,()=>self.DispatchEventE("SUBMIT_TXT_UnionChatEvent",getTxtInput()));

			_calcDataListHeight(_dataList,()=>{
				int len = _dataList.Length;
				for(int i=0;i<len;i++)
				{
					ChatData data = self._dataList[i];
					if(i-1 >= 0)
					{
						data.prev = self._dataList[i-1];
					}
					else
					{
						self._dataList[i].prev = null;
					}
					if(i+1 < self._dataList.Length)
					{
						self._dataList[i].next = self._dataList[i+1];
					}
					else
					{
						self._dataList[i].next = null;
					}
					if(i == 0)
					{
						data.y = 0.0f;
					}
					else
					{
						data.y = self._dataList[i-1].y+self._dataList[i-1].height+self.DISTANCE;
					}
					float stY = data.y;
					float edY = data.y+data.height+self.DISTANCE;
					if(!(edY < 0 || SHOW_AREA_H < stY))
					{
						_target.AttachMovie(self.LINKAGE_UNIT,"unit"+self._visibleUnitList.Length,-1,false,null,(a)=>{
							UnionChatUnit unit = new UnionChatUnit(a);
							unit.initialize(data,null);
							self._data2unit[data] = unit;
							unit.setY(data.y);
							self._visibleUnitList.Add(unit);
						});
					}
				}
				self._update();
				self._setSwipe();
			});
			if(_dataList.Length == 0)
			{
				self._update();
				self._setSwipe();
			}
		}

		public void setTxtInput(string str)
		{
			setTxt("txtInput",str);
		}

		public string getTxtInput()
		{
			return getTxt("txtInput");
		}

		/// <summary>
		/// Counts completions and calls callback once, after the last measurement; for an empty
		/// list the callback never runs.
		/// </summary>
		private void _calcDataListHeight(ListEx<ChatData> dataList,Action callback)
		{
			int len = dataList.Length;
			int count = 0;
			for(int i=0;i<len;i++)
			{
				ChatData data = dataList[i];
				_calcDataHeight(data,()=>{
					count++;
					if(count == len)
					{
						callback();
					}
				});
			}
		}

		/// <summary>
		/// Builds a temporary unit named after data.id, placed off-screen at y -1000, and waits for
		/// it to finish initializing. It then reads its height into data.height and detaches and
		/// finalizes it before calling back.
		/// </summary>
		private void _calcDataHeight(ChatData data,Action callback)
		{
			UnionChat self = this;
			_target.AttachMovie(LINKAGE_UNIT,"height_unit"+data.id,-1,false,null,(a)=>{
				UnionChatUnit unit = new UnionChatUnit(a);
				unit.setY(-1000);
				unit.initialize(data,()=>{
					self._target.DetachMovie("height_unit"+data.id);
					data.height = unit.getHeight();
					unit.finalize();
					callback();
				});
			});
		}

		/// <summary>
		/// Adds a message at the top once it is measured. Every y is then shifted, so all messages
		/// are restacked and the shown units are moved.
		/// </summary>
		public void pushFront(ChatData data)
		{
			UnionChat self = this;
			_calcDataHeight(data,()=>{
				if(self._dataList.Length > 0)
				{
					self._dataList[0].prev = data;
					data.next = self._dataList[0];
				}
				else
				{
					data.next = null;
				}
				data.prev = null;
				self._dataList.Insert(0,data);

				// Without any shown unit, _checkShowcaseVisible has no anchor row to grow from, so
				// one is attached for the new message.
				if(self._visibleUnitList.Length == 0)
				{
					_target.AttachMovie(self.LINKAGE_UNIT,"unit"+self._visibleUnitList.Length,-1,false,null,(a)=>{
						UnionChatUnit unit = new UnionChatUnit(a);
						unit.initialize(data,null);
						self._data2unit[data] = unit;
						unit.setY(data.y);
						self._visibleUnitList.Add(unit);
					});
				}

				int len = self._dataList.Length;
				for(int i=0;i<len;i++)
				{
					if(i == 0)
					{
						self._dataList[i].y = 0.0f;
					}
					else
					{
						self._dataList[i].y = self._dataList[i-1].y+self._dataList[i-1].height+self.DISTANCE;
					}
				}

				len = self._visibleUnitList.Length;
				for(int i=0;i<len;i++)
				{
					self._visibleUnitList[i].setY(self._visibleUnitList[i].data.y);
				}
				self._checkShowcaseVisible();

				// If the view is scrolled below the top, the container moves up by the new
				// message's height plus DISTANCE so the rows already on screen stay still; e.g. a
				// 40-high message shifts it by 50.
				if(_target.y < TARGET_Y)
				{
					_target.y -= data.height+self.DISTANCE;
					_setScrollBar();
					self._checkShowcaseVisible();
				}
			});
		}

		/// <summary>
		/// Appends a measured message below the last one; earlier y values are unchanged, so only
		/// the new y is computed.
		/// </summary>
		public void pushBack(ChatData data)
		{
			UnionChat self = this;
			_calcDataHeight(data,()=>{
				if(self._dataList.Length > 0)
				{
					ChatData last = self._dataList[self._dataList.Length-1];
					last.next = data;
					data.prev = last;
					data.y = last.y+last.height+self.DISTANCE;
				}
				else
				{
					data.y = 0.0f;
					data.prev = null;
				}
				data.next = null;
				self._dataList.Add(data);

				if(self._visibleUnitList.Length == 0)
				{
					_target.AttachMovie(self.LINKAGE_UNIT,"unit"+self._visibleUnitList.Length,-1,false,null,(a)=>{
						UnionChatUnit unit = new UnionChatUnit(a);
						unit.initialize(data,null);
						self._data2unit[data] = unit;
						unit.setY(data.y);
						self._visibleUnitList.Add(unit);
					});
				}

				self._checkShowcaseVisible();
			});
		}

		/// <summary>
		/// Stores the new gauge values on the message and redraws them only if the message
		/// currently has a shown unit; otherwise the values appear when a unit is next initialized
		/// with it.
		/// </summary>
		public void updateReinforcementChat(ChatData data,uint gaugeCurrent,uint gaugeMax,bool isValid)
		{
			data.gaugeCurrent = gaugeCurrent;
			data.gaugeMax = gaugeMax;
			data.isValid = isValid;
			UnionChatUnit value;
			if(_data2unit.TryGetValue(data,out value))
			{
				value.setGauge(gaugeCurrent,gaugeMax,isValid,data.isSelf);
			}
		}

		public bool isMustSwipe()
		{
			return _isMustSwipe;
		}

		/// <summary>
		/// Maps _target.y from TARGET_Y (top, 0) to -_btnsH (bottom, 1). Example: TARGET_Y 75,
		/// _btnsH 125, _target.y -25 gives 100/200 = 0.5.
		/// </summary>
		public float getScrollPosition()
		{
			return (TARGET_Y-_target.y)/(TARGET_Y+_btnsH);
		}

		public void updateChats()
		{
			int len = _visibleUnitList.Length;
			for(int i=0;i<len;i++)
			{
				UnionChatUnit unit = _visibleUnitList[i];
				unit.update();
			}
		}

		/// <summary>
		/// Unlinks and drops the first message with this id, restacks the messages after it, moves
		/// its unit to the pool, and refreshes layout and bounds. An unknown id changes no data.
		/// </summary>
		public void removeChat(string id)
		{
			int len = _dataList.Length;
			for(int i=0;i<len;i++)
			{
				if(_dataList[i].id == id)
				{
					ChatData removed = _dataList[i];
					if(removed.prev != null)
					{
						removed.prev.next = removed.next;
					}
					if(removed.next != null)
					{
						removed.next.prev = removed.prev;
					}
					_data2unit.Remove(removed);
					_dataList.RemoveAt(i);
					len = _dataList.Length;
					for(int j=i;j<len;j++)
					{
						// Only messages from the removed index on shift, each by the removed
						// height plus DISTANCE.
						_dataList[j].y = (j == 0) ? 0.0f : _dataList[j-1].y+_dataList[j-1].height+DISTANCE;
					}
					break;
				}
			}
			// Also pools the shown unit with this id.
			len = _visibleUnitList.Length;
			for(int i=0;i<len;i++)
			{
				UnionChatUnit unit = _visibleUnitList[i];
				if(unit.data.id == id)
				{
					unit.setVisible(false);
					_visibleUnitList.RemoveAt(i);
					_restUnitList.Add(unit);
					break;
				}
			}
			len = _visibleUnitList.Length;
			for(int i=0;i<len;i++)
			{
				_visibleUnitList[i].setY(_visibleUnitList[i].data.y);
			}
			_checkShowcaseVisible();
			_update();
		}

		/// <summary>
		/// Syncs shown units with the window in three steps: pool units now outside it, find an
		/// anchor if none remain, then grow the shown run up through prev links and down through
		/// next links.
		/// </summary>
		private void _checkShowcaseVisible()
		{
			UnionChat self = this;
			int visibleUnitLen = _visibleUnitList.Length;
			// Walks backwards so RemoveAt does not skip the next unit.
			while(--visibleUnitLen >= 0)
			{
				UnionChatUnit unit = _visibleUnitList[visibleUnitLen];
				float stY = unit.getY()+_target.y-TARGET_Y;
				float edY = stY+unit.data.height+self.DISTANCE;
				if(edY < 0 || SHOW_AREA_H < stY)
				{
					unit.setVisible(false);
					_data2unit.Remove(unit.data);
					_visibleUnitList.RemoveAt(visibleUnitLen);
					_restUnitList.Add(unit);
				}
			}

			ChatData firstData = null;
			// With no shown unit left, binary-search the y-sorted list for any message overlapping
			// the window; the search moves down when the probe lies above the window and up when
			// it lies below.
			if(_visibleUnitList.Length == 0)
			{
				UnionChatUnit unit;
				int st = 0;
				int ed = _dataList.Length-1;
				int middle = ed;
				while(st <= ed)
				{
					middle = (st+ed)/2;
					ChatData data = _dataList[middle];
					float stY = data.y+_target.y-TARGET_Y;
					float edY = stY+data.height+self.DISTANCE;
					if(0 <= edY && stY <= SHOW_AREA_H)
					{
						break;
					}
					else if(edY < 0)
					{
						st = middle+1;
					}
					else
					{
						ed = middle-1;
					}
				}
				// No message overlaps the window, including the empty-list case where ed starts at
				// -1, so there is nothing to show.
				if(st > ed)
				{
					return;
				}
				else
				{
					firstData = _dataList[middle];

					if(_restUnitList.Length > 0)
					{
						unit = _restUnitList[_restUnitList.Length-1];
						_restUnitList.RemoveAt(_restUnitList.Length-1);
						unit.initialize(firstData,null);
						self._data2unit[firstData] = unit;
						unit.setY(firstData.y);
						unit.setVisible(true);
						_visibleUnitList.Insert(0,unit);
					}
					else
					{
						// New units are named by the next slot index, counting shown and pooled
						// units, which keeps the names in the range _detachUnits and finalize
						// detach.
						int len = _visibleUnitList.Length+_restUnitList.Length;
						_target.AttachMovie(LINKAGE_UNIT,"unit"+len,-1,false,null,(a)=>{
							unit = new UnionChatUnit(a);
							unit.initialize(firstData,null);
							self._data2unit[firstData] = unit;
							unit.setY(firstData.y);
							unit.setVisible(true);
							_visibleUnitList.Insert(0,unit);
						});
					}
				}
			}

			// Messages above the first shown unit only need their bottom edge to reach the window
			// top; the walk stops at the first one fully above it.
			ChatData prev = _visibleUnitList[0].data.prev;
			while(prev != null)
			{
				float stY = prev.y+_target.y-TARGET_Y;
				float edY = stY+prev.height+self.DISTANCE;
				if(0 <= edY)
				{
					if(_restUnitList.Length > 0)
					{
						UnionChatUnit unit = _restUnitList[_restUnitList.Length-1];
						_restUnitList.RemoveAt(_restUnitList.Length-1);
						unit.initialize(prev,null);
						self._data2unit[prev] = unit;
						unit.setY(prev.y);
						unit.setVisible(true);
						_visibleUnitList.Insert(0,unit);
					}
					else
					{
						int maxLen = _visibleUnitList.Length+_restUnitList.Length;
						_target.AttachMovie(LINKAGE_UNIT,"unit"+maxLen,-1,false,null,(a)=>{
							UnionChatUnit unit = new UnionChatUnit(a);
							unit.initialize(prev,null);
							self._data2unit[prev] = unit;
							unit.setY(prev.y);
							unit.setVisible(true);
							_visibleUnitList.Insert(0,unit);
						});
					}
					prev = prev.prev;
				}
				else
				{
					break;
				}
			}

			// Likewise downward: add messages while their top is still within the window height.
			ChatData next = _visibleUnitList[_visibleUnitList.Length-1].data.next;
			while(next != null)
			{
				float stY = next.y+_target.y-TARGET_Y;
				float edY = stY+next.height+self.DISTANCE;
				if(stY <= SHOW_AREA_H)
				{
					if(_restUnitList.Length > 0)
					{
						UnionChatUnit unit = _restUnitList[_restUnitList.Length-1];
						_restUnitList.RemoveAt(_restUnitList.Length-1);
						unit.initialize(next,null);
						self._data2unit[next] = unit;
						unit.setY(next.y);
						unit.setVisible(true);
						_visibleUnitList.Add(unit);
					}
					else
					{
						int maxLen = _visibleUnitList.Length+_restUnitList.Length;
						_target.AttachMovie(LINKAGE_UNIT,"unit"+maxLen,-1,false,null,(a)=>{
							UnionChatUnit unit = new UnionChatUnit(a);
							unit.initialize(next,null);
							self._data2unit[next] = unit;
							unit.setY(next.y);
							unit.setVisible(true);
							_visibleUnitList.Add(unit);
						});
					}
					next = next.next;
				}
				else
				{
					break;
				}
			}

			_update();
		}

		/// <summary>
		/// Recomputes content height and scroll bounds. Example: _sumHeight 700, window 430,
		/// TARGET_Y 75 gives _btnsH = 700-430-75+15 = 210, so _target.y spans 75 to -210, a travel
		/// of 285 = 700+15-430.
		/// </summary>
		private void _update()
		{
			if(_dataList.Length > 0)
			{
				ChatData lastData = _dataList[_dataList.Length-1];
				_sumHeight = lastData.y+lastData.height;
			}
			else
			{
				_sumHeight = 0.0f;
			}
			if(_sumHeight+15 > SHOW_AREA_H)
			{
				_btnsH = _sumHeight-SHOW_AREA_H-TARGET_Y+15;
				_isMustSwipe = true;
			}
			else
			{
				_isMustSwipe = false;
			}
		}

		/// <summary>
		/// Drops all touch handlers and either waits for the next press on _btnBase or, when a
		/// press interrupts a fling, starts the gesture at once.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			UnionChat self = this;
			_anyPressed = false;
			_isPressBtn = false;
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			if(shouldStartSwipeImmeidately)
			{
				self._startSwipe();
			}
			else{
				_btnBase.AddEH(LwfButtonEvent.PRESS,()=>self._startSwipe());
			}
		}

		/// <summary>
		/// Starts a gesture: records the first touch and time, converts the mask origin into touch
		/// units, and ends the gesture on release or roll-out.
		/// </summary>
		private void _startSwipe()
		{
			initTouchScale();
			_offset = _scrollMaskSet.LocalToGlobal(new Point(0,0));
			_offset.x /= scaleToPointX;
			_offset.y /= scaleToPointY;
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_nowBtn = null;
			_firstX = touchX;
			_firstY = touchY;
			_t0 = _t1 = UnityEngine.Time.time;
			_pX0 = _pX1 = _firstX;
			_pY0 = _pY1 = _firstY;
			_beforeY = _firstY;
			_beforeTargetY = _target.y;
			UnionChat self = this;
			_btnBase.AddEH(LwfButtonEvent.RELEASE,()=>self._endSwipe());
			_btnBase.AddEH(LwfButtonEvent.ROLL_OUT,()=>self._endSwipe());
			// The per-frame handler is added only when the content can scroll; otherwise only the
			// release handler runs.
			if(_isMustSwipe)
			{
				mc.AddEH(LwfEvent.ENTER_FRAME,()=>{
					float touchx = touchX;
					float touchy = touchY;
					float time = UnityEngine.Time.time;
					// While the gesture is undecided, check every frame. Afterwards, take a new
					// sample and scroll only when the touch moved or 0.3 s passed, which also
					// keeps the fling sample fresh.
					if(_t0 != 0.0f)
					{
						self._checkSwipe();
					}
					else
					{
						if(_pX1 != touchx || _pY1 != touchy || time-_t1 > 0.3f)
						{
							_t1 = time;
							_pX0 = _pX1;
							_pX1 = touchx;
							_pY0 = _pY1;
							_pY1 = touchy;
							self._checkSwipe();
						}
					}
				});
			}
		}

		/// <summary>
		/// Hit-tests the first touch, relative to the mask, against each shown unit's button rect
		/// shifted by the container position. The first hit is pressed and scrolling is locked.
		/// Units with no button size are skipped.
		/// </summary>
		private void _checkBtnPush()
		{
			int len = _visibleUnitList.Length;
			Point p = new Point(_firstX-_offset.x,_firstY-_offset.y);
			for(int i=0;i<len;i++)
			{
				UnionChatUnit unit = _visibleUnitList[i];
				SizeData size = unit.getBtnSize();
				if(size == null)
				{
					continue;
				}
				float stX = size.getMinX()+_target.x;
				float edX = size.getMaxX()+_target.x;
				float stY = size.getMinY()+_target.y;
				float edY = size.getMaxY()+_target.y;

				if(p.x >= stX && p.x <= edX && p.y >= stY && p.y <= edY)
				{
					_nowBtn = unit;
					_nowBtn.press();
					_isPressBtn = true;
					_anyPressed = true;
					OnTap();
					break;
				}
			}
		}

		private void _checkSwipe()
		{
			float touchx = touchX;
			float touchy = touchY;
			// Deciding phase: under the drag threshold the gesture stays a possible tap, becoming
			// a button press after 0.3 s of holding. At or over the threshold it becomes a drag
			// with no button press.
			if(_t0 != 0.0f)
			{
				Vector2 dis = new Vector2(touchx-_firstX,touchy-_firstY);
				float mag = dis.magnitude;
				if(mag < ScreenParameters.DragStartThreshold)
				{
					if(UnityEngine.Time.time-_t0 > 0.3f)
					{
						_t0 = 0.0f;
						_checkBtnPush();
					}
					else
					{
						return;
					}
				}
				else
				{
					_t0 = 0.0f;
				}
			}

			// Makes the scroll delta zero while a row button is pressed.
			if(_anyPressed)
			{
				touchy = _beforeY;
			}

			// Moves the content with the finger, then clamps it to [-_btnsH, TARGET_Y].
			_target.y -= (_isMustSwipe ? _beforeY-touchy : 0.0f);
			if(_target.y < -_btnsH)
			{
				_target.y = -_btnsH;
			}
			else if(_target.y > TARGET_Y)
			{
				_target.y = TARGET_Y;
			}

			// Uses the move actually applied after clamping, so the paper edge does not move past
			// the scroll limits.
			float dis2 = (_isMustSwipe ? _target.y-_beforeTargetY : 0.0f);
			_setScrollBar();
			_paperEdge.setMove(dis2);
			_beforeY = touchy;
			_beforeTargetY = _target.y;

			_checkShowcaseVisible();
			_checkBtnPushing();
		}

		private void _checkBtnPushing()
		{
			if(_nowBtn == null)
			{
				return;
			}
			if(_isPressBtn)
			{
				// Uses the latest sample, not the live touch, and cancels the press once it leaves
				// the button rect.
				Point p = new Point(_pX1-_offset.x,_pY1-_offset.y);
				SizeData size = _nowBtn.getBtnSize();
				float stX = size.getMinX()+_target.x;
				float edX = size.getMaxX()+_target.x;
				float stY = size.getMinY()+_target.y;
				float edY = size.getMaxY()+_target.y;
				if(p.x < stX || p.x > edX || p.y < stY || p.y > edY)
				{
					_isPressBtn = false;
					_nowBtn.release();
					_nowBtn = null;
				}
			}
		}

		/// <summary>
		/// Finishes a gesture: a quick release still under the threshold is tested as a tap, a
		/// pressed button fires only if the finger drifted less than 1 unit vertically, and
		/// otherwise a fling starts.
		/// </summary>
		private void _endSwipe()
		{
			UnionChat self = this;
			float touchx = touchX;
			float touchy = touchY;
			if(_t0 != 0.0f)
			{
				Vector2 dis = new Vector2(touchx-_firstX,touchy-_firstY);
				float mag = dis.magnitude;
				if(mag < ScreenParameters.DragStartThreshold)
				{
					_checkBtnPush();
					_checkBtnPushing();
				}
				_t0 = 0.0f;
			}

			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			// Positive when the finger ended above where it started.
			float dy = _firstY-touchy;

			bool pressableFlag = false;

			if(_isPressBtn)
			{
				_nowBtn.release();
				if(dy < 1.0f && dy > -1.0f)
				{
					_onPress();
				}
			}
			if(!pressableFlag)
			{
				// The last sampled movement becomes the fling speed. Speeds under 1 unit per
				// frame, or no scroll range, end the gesture at once.
				_movePower = (_isMustSwipe ? _pY1-_pY0 : 0.0f);
				if((_movePower < 1.0f && _movePower > -1.0f) || _btnsH <= 0.0f || !_isMustSwipe)
				{
					_setSwipe();
				}
				else{
					// A press during the fling stops it and starts a new drag immediately.
					_btnBase.AddEH(LwfButtonEvent.PRESS,()=>_setSwipe(true));
					mc.AddEH(LwfEvent.ENTER_FRAME,()=>self._lastMoveSwipe());
				}
			}
		}

		/// <summary>
		/// One fling frame: the speed decays by 0.8 each frame, the content moves, and the fling
		/// ends at either limit or below 1 unit. Example: speed 10 runs 11 frames (8, 6.4, ...,
		/// 0.86) and travels about 36.6.
		/// </summary>
		private void _lastMoveSwipe()
		{
			_movePower *= 0.8f;
			float targetY = _target.y;
			_target.y += _movePower;
			if(_target.y < -_btnsH)
			{
				_target.y = -_btnsH;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			else if(_target.y > TARGET_Y)
			{
				_target.y = TARGET_Y;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			else if(_movePower < 1.0f && _movePower > -1.0f)
			{
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			_setScrollBar();
			_paperEdge.setMove(_target.y-targetY);
			_checkShowcaseVisible();
		}

		/// <summary>
		/// Only unit types 2 and 3 raise events, each with the unit's id; other types do nothing on
		/// tap.
		/// </summary>
		private void _onPress()
		{
			float type = _nowBtn.getUnitType();
			if(type == 2)
			{
				DispatchEventE("SHOW_DIALOG_UnionChatEvent",_nowBtn.getId());
			}
			else if(type == 3)
			{
				DispatchEventE("JOIN_LOBBY_UnionChatEvent",_nowBtn.getId());
			}
		}

		/// <summary>
		/// Gives the scroll bar the window height, content height, top position and current offset
		/// to place its thumb.
		/// </summary>
		private void _setScrollBar()
		{
			_scrollBar.setScroll(SHOW_AREA_H,_sumHeight,TARGET_Y,_target.y);
		}

		/// <summary>
		/// Releases handlers and sub-objects. Unit slots are detached while _target still exists,
		/// and before base.finalize.
		/// </summary>
		public override void finalize()
		{
			_targetUnionFlag.DetachLWFObject("flag");
			_btnTxtInput.ClearEH(LwfButtonEvent.PRESS);
			_btnInfo.ClearEH(SubButton.PRESS);
			_btnSubmit.ClearEH(SubButton.PRESS);
			// Shown plus pooled units cover every "unit" slot name that was handed out.
			int len = _visibleUnitList.Length+_restUnitList.Length;
			for(int i=0;i<len;i++)
			{
				_target.DetachMovie("unit"+i);
			}

			_targetUnionFlag = null;
			_btnTxtInput = null;
			_btnInfo.finalize();
			_btnInfo = null;
			_btnSubmit.finalize();
			_btnSubmit = null;
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			_btnBase = null;
			_scrollMaskSet = null;
			_target = null;
			_paperEdge.finalize();
			_paperEdge = null;
			_scrollBar.finalize();
			_scrollBar = null;
			_data2unit = new Dictionary<ChatData,UnionChatUnit>();

			base.finalize();
		}
	}
}
