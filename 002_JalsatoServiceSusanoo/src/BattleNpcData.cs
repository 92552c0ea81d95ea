/// <summary>
/// Read-only data holders for a nested map, area and stage hierarchy: a map holds a list of areas,
/// and each area holds a list of stages. Every value is set once by a constructor and then exposed
/// only through getters, with no setters. The lists and the runes array are kept as the references
/// that were passed in, so the caller and these objects share them.
/// </summary>
public class BattleNpcAreaData {
	private uint _areaId;
	private string _areaName;
	private int _status;
	private bool _hasDarkLord;
	private ListEx<BattleNpcStageData> _stageList;
	private bool _isNew;

	public BattleNpcAreaData(uint areaId, string name, int status, bool hasDarkLord, ListEx<BattleNpcStageData> stageList, bool isNew) {
		_areaId = areaId;
		_areaName = name;
		_status = status;
		_hasDarkLord = hasDarkLord;
		_stageList = stageList;
		_isNew = isNew;
	}

	public uint AreaId {
		get{ return _areaId; }
	}
	public string AreaName {
		get{ return _areaName; }
	}
	public int Status {
		get{ return _status; }
	}
	public bool HasDarkLord {
		get{ return _hasDarkLord; }
	}
	public ListEx<BattleNpcStageData> StageList {
		get{ return _stageList; }
	}
	public bool IsNew {
		get{ return _isNew; }
	}
}// end CLASS

/// <summary>
/// Top of the hierarchy: one map with its name, its cleared flag and its areas, each a
/// BattleNpcAreaData.
/// </summary>
public class BattleNpcMapData {
	private uint _mapId;
	private string _name;
	private bool _cleared;
	private ListEx<BattleNpcAreaData> _areaList;

	public BattleNpcMapData (uint mapId, string name, bool cleared, ListEx<BattleNpcAreaData> areaList) {
		_mapId = mapId;
		_name = name;
		_cleared = cleared;
		_areaList = areaList;
	}

	public uint MapId {
		get{ return _mapId; }
	}
	public string Name {
		get{return _name;}
	}
	public bool Cleared {
		get{ return _cleared; }
	}
	public ListEx<BattleNpcAreaData> AreaList {
		get{ return _areaList; }
	}
}// end CLASS

/// <summary>
/// Leaf of the hierarchy: one stage. The runes array is stored as passed, so the Runes getter hands
/// out that same array, and changes made to it through either reference are seen by both.
/// </summary>
public class BattleNpcStageData {
	private uint _stageId;
	private string _stageName;
	private uint _progress;
	private uint _orb;
	private uint _materia;
	private bool _cleared;
	private bool _hasDarkLord;
	private uint[] _runes;
	private long _darkLordRefreshTime;
	private bool _isNew;

	/// <summary>
	/// Arguments are taken in the same order as the fields they fill. The refresh time is kept as a
	/// raw long with no conversion.
	/// </summary>
	public BattleNpcStageData (uint stageId, string name, uint progress, uint orb, uint materia, bool cleared, bool hasDarkLord, uint[] runes, long darkLordRefTime, bool isNew) {
		_stageId = stageId;
		_stageName = name;
		_progress = progress;
		_orb = orb;
		_materia = materia;
		_cleared = cleared;
		_hasDarkLord = hasDarkLord;
		_runes = runes;
		_darkLordRefreshTime = darkLordRefTime;
		_isNew = isNew;
	}

	public uint StageId {
		get{ return _stageId; }
	}
	public string StageName {
		get{ return _stageName; }
	}
	public uint Progress {
		get{ return _progress; }
	}
	public uint Orb {
		get{ return _orb; }
	}
	public uint Materia {
		get{ return _materia; }
	}
	public bool Cleared {
		get{ return _cleared; }
	}
	public bool HasDarkLord {
		get{ return _hasDarkLord; }
	}
	public uint[] Runes {
		get{ return _runes; }
	}
	public long DarkLordRefreshTime {
		get{ return _darkLordRefreshTime; }
	}
	public bool IsNew {
		get{ return _isNew; }
	}
}// end CLASS
