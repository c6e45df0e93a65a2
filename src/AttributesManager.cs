/*
 * Singleton that reads attribute ids from a CSV asset into a list during the app's main load, then
 * raises a static signal. Readers of Attributes should wait for sigInitialized, because the list
 * stays empty until the load has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AttributesManager : SingletonBehaviour<AttributesManager>
{
	public static Action sigInitialized = null;

	[SerializeField] TextAsset _csvAttributes = null;
	[SerializeField] int _maxAttributeValue = 100;

	[SerializeField] List<string> _attributes = new List<string>();

	public int MaxAttributeValue { get { return _maxAttributeValue; } }
	public List<string> Attributes { get { return _attributes; } }

	protected override void Awake()
	{
		base.Awake();
		AppManager.sigAppMainLoad.Add(LoadAttributes, 1);
	}

	void LoadAttributes()
	{
		if(_csvAttributes == null)
		{
			Debug.LogError("AttributesManager.LoadAttributes: No attributes csv file specified!");
			return;
		}

		List<Dictionary<string, string>> csv = new List<Dictionary<string, string>>();
		ParseCSV.parse(_csvAttributes.text, csv);
		for(int i = 0; i < csv.Count; i++)
		{
			// The Dictionary indexer throws if a parsed row has no "id" key.
			_attributes.Add(csv [i] ["id"]);
		}

		if(sigInitialized != null)
		{
			sigInitialized();
		}
	}
}
