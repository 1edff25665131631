/*
 * Holds one asset's data: an identity (CUSIP, color, shape prefab, symbol) parsed from a row of
 * strings, price/share/date records at year, month and week granularity, trading rows, and
 * corporate actions with ratios. SetAssetProperties, SetCorporateAction and SetAssetTrading each
 * fill their part from string rows, while the three history lists are assigned through their
 * properties. GetCARatio looks up a ratio by exact date. GetFilteredAssetData builds a new
 * instance whose history lists skip leading entries and which shares the rest with the source.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;




public class BusinessObjectData
{
	/// <summary>
	/// Each value is a column index into the row given to SetAssetProperties: 0 is the CUSIP, 1 the
	/// hex color, 2 the shape key and 3 the symbol.
	/// </summary>
	public enum AssetInfoType
	{
		CUSIP = 0,
		COLOR,
		SHAPE,
		SYMBOL
	}

	/// <summary>
	/// SetAssetTrading reads price, shares and date from the literal columns 0, 1 and 2, which
	/// match the order of these values.
	/// </summary>
	public enum HistoryType
	{
		PRICE = 0,
		SHARES,
		DATE,
	}

	/// <summary>
	/// Column indexes into each row given to SetCorporateAction.
	/// </summary>
	public enum CorporateActionType
	{
		DATE = 0,
		TYPE,
		RATIO
	}

	public enum ShapeType
	{
		RECTANGLE = 0,
	}	

	public class HistoryData
	{
		public float price;
		public float shares;
		public string date;
	}

	public class CorporateActionData
	{
		public string date;
		public string type;
		public float ratio;
	}

	// Attributes
	private List<HistoryData> _listHistoryYear;
	private List<HistoryData> _listHistoryMonth;
	private List<HistoryData> _listHistoryWeek;

	private List<HistoryData> _listTrading;

	private List<CorporateActionData> _listCorporateAction;

	private string _cusip;
	private Color _color;
	private GameObject _prefabShape;
	private string _symbol;

	private float _unrealizedGain;

	/// Public Properties
	public List<HistoryData> listHistoryYear
	{
		get
		{
			return _listHistoryYear;
		}
		set
		{
			_listHistoryYear = value;
		}
	}

	public List<HistoryData> listHistoryMonth
	{
		get
		{
			return _listHistoryMonth;
		}
		set
		{
			_listHistoryMonth = value;
		}
	}

	public List<HistoryData> listHistoryWeek
	{
		get
		{
			return _listHistoryWeek;
		}
		set
		{
			_listHistoryWeek = value;
		}
	}

	/// <summary>
	/// Null until SetAssetTrading runs.
	/// </summary>
	public List<HistoryData> listTrading
	{
		get
		{
			return _listTrading;
		}
	}

	public List<CorporateActionData> listCorporteAction
	{
		get
		{
			return _listCorporateAction;
		}
	}

	public string cusip
	{	
		get
		{
			return _cusip;
		}
	}

	public Color color
	{
		get
		{
			return _color;
		}
	}

	public GameObject prefabShape
	{
		get
		{
			return _prefabShape;
		}
	}

	public string symbol
	{
		get
		{
			return _symbol;
		}
	}

	public float unrealizedGain
	{
		get
		{
			return _unrealizedGain;
		}
	}

	/// <summary>
	/// The row needs at least four entries, and its shape entry must be a key of p_dictionaryShape,
	/// or the dictionary indexer throws KeyNotFoundException.
	/// </summary>
	public void SetAssetProperties(List<string> p_listAssetProperties, Dictionary<string, GameObject> p_dictionaryShape)
	{
		_cusip = p_listAssetProperties[(int)AssetInfoType.CUSIP];
		_color = HexToColor(p_listAssetProperties[(int)AssetInfoType.COLOR].ToString());
		_prefabShape = p_dictionaryShape[p_listAssetProperties[(int)AssetInfoType.SHAPE]];
		_symbol = p_listAssetProperties[(int)AssetInfoType.SYMBOL];
	}

	/// <summary>
	/// Character 0 is skipped and three two-digit hex pairs follow it, so "#FF8000" gives r=255,
	/// g=128, b=0 and the color (1, 0.502, 0, 1). Alpha is always 1, and a string shorter than
	/// seven characters makes Substring throw.
	/// </summary>
	private Color HexToColor(string p_color)
	{
		byte _r = byte.Parse(p_color.Substring (1, 2), NumberStyles.HexNumber);
		byte _g = byte.Parse(p_color.Substring (3, 2), NumberStyles.HexNumber);
		byte _b = byte.Parse(p_color.Substring (5, 2), NumberStyles.HexNumber);

		return new Color(_r / 255f, _g / 255f, _b / 255f, 1);
	}

	public void SetAssetHistory(List<List<string>> p_listHistory)
	{
	}

	public void SetCorporateAction(List<List<string>> p_listCA)
	{
				// Each call replaces the previous list rather than appending to it.
				_listCorporateAction = new List<CorporateActionData>();

				foreach(List<string> _item in p_listCA)
				{
					CorporateActionData _caData = new CorporateActionData();
					_caData.date = _item[(int)CorporateActionType.DATE];
					_caData.type = _item[(int)CorporateActionType.TYPE];
					// float.Parse throws on a non-numeric ratio, which stops the loop and leaves
					// the list holding only the rows before it.
					_caData.ratio = float.Parse(_item[(int)CorporateActionType.RATIO]);

					_listCorporateAction.Add(_caData);
				}
	}

	/// <summary>
	/// The list is scanned in order and the first exact string match on the date wins. With no
	/// match it returns 1, so a caller that multiplies by the result leaves values unchanged.
	/// SetCorporateAction must have run first, because the loop reads the list directly.
	/// </summary>
	public float GetCARatio(string p_date)
	{
				CorporateActionData _caData = new CorporateActionData();

				foreach(CorporateActionData _item in _listCorporateAction)
				{
					_caData = _item;

					if (_item.date == p_date)
					{
						return _item.ratio;
					}
					
				}


					return 1;
	}

	public void SetAssetTrading(List<List<string>> p_listTrading)
	{

				_listTrading = new List<HistoryData>();

				for (int i=0; i<p_listTrading.Count; i++)
				{
					HistoryData _objectHistory = new HistoryData();
					
					// TryParse leaves 0 when a cell is not a number, so bad price or share cells
					// become 0 instead of throwing. Each row needs at least three cells.
					float.TryParse(p_listTrading[i][0], out _objectHistory.price);
				  	// Each pass reads price, shares and date from the same row.
				  	float.TryParse(p_listTrading[i][1], out _objectHistory.shares);

					_objectHistory.date = p_listTrading[i][2];


					_listTrading.Add(_objectHistory);
				}

		
	}

	/// <summary>
	/// Only references are assigned, so the lists passed in are shared with their owner, not
	/// copied.
	/// </summary>
	private void Clone(string p_cusip, Color p_color, GameObject p_prefabShape, string p_symbol, List<HistoryData> p_listYear, List<HistoryData> p_listMonth, List<HistoryData> p_listWeek, List<HistoryData> p_listTrading, float p_unrealizedGain, List<CorporateActionData> p_listCorporateAction)
	{
		_color = p_color;
		_cusip = p_cusip;
		_prefabShape = p_prefabShape;
		_symbol = p_symbol;
		_listHistoryYear = p_listYear;
		_listHistoryMonth = p_listMonth;
		_listHistoryWeek = p_listWeek;
		_listTrading = p_listTrading;
		_listCorporateAction = p_listCorporateAction;
		_unrealizedGain = p_unrealizedGain;
	}

    /// <summary>
    /// Each of the year, month and week lists is copied from p_index to its end. For example, a
    /// list of 10 with p_index 7 keeps items 7, 8 and 9, and p_index at or past the count gives an
    /// empty list. All three lists must already be set.
    /// </summary>
    public BusinessObjectData GetFilteredAssetData(int p_index)
    {
        BusinessObjectData _resultData = new BusinessObjectData();

        List<HistoryData> _tempListHistoryTrading = new List<HistoryData>();
        for( int i = p_index; i < this._listHistoryYear.Count; i++ )
        {
            _tempListHistoryTrading.Add(this._listHistoryYear[i]);
        }
        
        List<HistoryData> _tempListHistoryMonth = new List<HistoryData>();
        for( int i = p_index; i < this._listHistoryMonth.Count; i++ )
        {
            _tempListHistoryMonth.Add(this._listHistoryMonth[i]);
        }

        List<HistoryData> _tempListHistoryWeek = new List<HistoryData>();
        for( int i = p_index; i < this._listHistoryWeek.Count; i++ )
        {
            _tempListHistoryWeek.Add(this._listHistoryWeek[i]);
        }

        // The trading and corporate-action lists are passed by reference, so changes to them
        // through either instance show in both.
        _resultData.Clone(this._cusip, this._color, this._prefabShape, this._symbol, _tempListHistoryTrading, _tempListHistoryMonth, _tempListHistoryWeek, _listTrading, _unrealizedGain, _listCorporateAction );

        return _resultData; 
    }

}
