using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;

/// <summary>
/// On Awake, registers the transform and sibling components by type name and publishes the glue
/// items as Transients, then disables itself.
/// </summary>
public class TransientGlue : MonoBehaviour
{
	[SerializeField] List<TransientGlueItem> 						_glueItems = new List<TransientGlueItem>();
	
	private List<Behaviour> 										_components = new List<Behaviour>();
	private List<TransientLinkItem>									_linkItems = new List<TransientLinkItem>();
	private Dictionary<string, UnityEngine.Object> 					_behaviourItems = new Dictionary<string, UnityEngine.Object>();

	public List<Behaviour> Components { get { return _components; } }
	
	private void Awake()
	{
		// A component disabled in the editor skips linking altogether.
		if(!enabled)
			return;
		
		// A component list filled in advance is kept; otherwise every Behaviour on this GameObject
		// is gathered.
		if(_components.Count == 0)
		{
			GetComponents<Behaviour>(_components);
		}
		
		Connect();
		
		
		// Disabled after connecting, so a later Awake call returns at the enabled check.
		enabled = false;
	}


		
	public void Connect()
	{		
		// INIT BEHAVIOURS /////////////////////////////////

			// Register transform as indexable item
			_behaviourItems[this.transform.GetType().Name] = this.transform;

			for(int i=0; i<_components.Count; i++)
			{

				// Components of the same type share a key; the last one registered wins.
				Behaviour comp = _components[i];
					
				// Register component as indexable item						
				_behaviourItems[comp.GetType().Name] = comp;


				// Automatically register TransientLinkFields
				TransientLink.Connect(_linkItems, comp);
			}
			
			
		// LINK GLUE ITEMS /////////////////////////////////

			for(int i=0; i<_glueItems.Count; i++)
			{
				TransientGlueItem glueItem = _glueItems[i];

				// Transient objects set by linked behaviours
				if(_behaviourItems.ContainsKey(glueItem.PropertyId))
				{
					string transientId = glueItem.TransientId;
					UnityEngine.Object behaviourItem = _behaviourItems[glueItem.PropertyId];
					
                    TransientType transientType = Transient.GetType(transientId);
                    if(transientType != TransientType.None)
                    {
                        // Reports only a clash with another owner; setting the same object again
                        // is allowed.
                        if(transientType != TransientType.Object || Transient.GetObject<UnityEngine.Object>(transientId) != behaviourItem)
                        {
                    	    Debug.LogErrorFormat("TransientGlue - Transient {0} is already set as a {1}! This probably means you have two items with the same transient Id", transientId, transientType);
                        }
                    }
					
					// The object is assigned even after a clash is reported, replacing the earlier
					// value.
					Transient.SetObject(transientId, behaviourItem);
				}
				else
				{	
					// Transient object linked by cross-references
					
					TransientLinkItem linkItem = _linkItems.Find(x => x.Id == glueItem.PropertyId);
					if(linkItem != null)
					{
						glueItem.Connect(linkItem);
					}
				}
			}
		
	}
	
	/// <summary>
	/// Disconnects the glue items first, while _linkItems can still be searched, and then clears
	/// the lists.
	/// </summary>
	public void Disconnect()
	{
			// Clear transient glue items
			for(int i=0; i<_glueItems.Count; i++)
			{
				TransientGlueItem glueItem = _glueItems[i];				
				
				TransientLinkItem linkItem = _linkItems.Find(x => x.Id == glueItem.PropertyId);
				if(linkItem != null)
				{
					glueItem.Disconnect(linkItem);
				}				
			}
			_linkItems.Clear();
			
			
			// Clear automatic transient glue items
			for(int i=0; i<_components.Count; i++)
			{
				TransientLink.Disconnect(_components[i]);
			}			
			
	}
}

/// <summary>
/// Static registry of [TransientLinkField] properties, keyed by owning object and then by property
/// name, so Set and Touch can notify listeners.
/// </summary>
public static class TransientLink
{
	static private Dictionary<object, Dictionary<string, TransientLinkItem>> _propertyLookup = 
		new Dictionary<object, Dictionary<string, TransientLinkItem>>();

	/// <summary>
	/// Clears the object's entries and removes its key, so the object is no longer referenced by
	/// the static dictionary.
	/// </summary>
	public static void Disconnect(object obj)
	{
		if(_propertyLookup.ContainsKey(obj))
		{
			Dictionary<string, TransientLinkItem> lookup = _propertyLookup[obj];
			lookup.Clear();
			_propertyLookup.Remove(obj);
		}
	}
	
	public static void Connect(List<TransientLinkItem> linkItems, object obj)
	{
		ForEach (obj, (string id, object propertyObj, PropertyInfo property) => 
        {
			TransientLinkItem linkItem = new TransientLinkItem(id, propertyObj, property);
			linkItems.Add(linkItem);
			AddToPropertyLookup(linkItem);
	    });
	}

	private static void AddToPropertyLookup(TransientLinkItem item)
	{
		if(!_propertyLookup.ContainsKey(item.Obj))
		{
			_propertyLookup[item.Obj] = new Dictionary<string, TransientLinkItem>();
		}
		
		Dictionary<string, TransientLinkItem> objectLookup = _propertyLookup[item.Obj];
		// The key is the bare property name, while the id passed to the link item has the
		// type-name prefix in front.
		objectLookup[item.PropertyInfo.Name] = item;
	}
	
	private static TransientLinkItem LookupItem(object obj, string propertyName)
	{
		TransientLinkItem item = null;
		if(_propertyLookup.ContainsKey(obj))
		{
			Dictionary<string, TransientLinkItem> objectLookup = _propertyLookup[obj];
            if (objectLookup.ContainsKey(propertyName))
			    item = objectLookup[propertyName];
            else
                Debug.LogErrorFormat("TransientLinkItem.LookupItem: Could not find property name '{0}' in '{1}'", propertyName, obj);
		}
		
		return item;
	}
	
	public static void ForEach(object obj, Action<string, object, PropertyInfo> action)
	{
		ForEach(obj, obj.GetType().Name, action);
	}
	
	/// <summary>
	/// Only public properties with TransientLinkField are visited, with ids formed as the prefix
	/// plus the property name. Providers can add more links under the same prefix.
	/// </summary>
	public static void ForEach(object obj, string prefix, Action<string, object, PropertyInfo> action)
	{
		Type type = obj.GetType();
		PropertyInfo[] propertyInfos = type.GetProperties();
		for(int i=0; i<propertyInfos.Length; i++)
		{
			PropertyInfo propertyInfo = propertyInfos[i];
			object[] attrs = propertyInfo.GetCustomAttributes(typeof(TransientLinkField), false);
			if(attrs.Length > 0 && action != null)
			{
				action(prefix + propertyInfo.Name, obj, propertyInfo);
			}
		}
		
		ITransientLinkProvider provider = obj as ITransientLinkProvider;
		if(provider != null)
		{
			provider.ForEachTransientLink(prefix, action);
		}
	}



	// TRANSIENT LINK /////////////////////////////////////////////////////

	/// <summary>
	/// Set the specified value of the property. Automatically notifies TransientLinkHandlers of change. The TransientLinkField property MUST call this for change to be propogated.
	/// </summary>
	public static bool Set<T>(object obj, string propertyName, ref T field, T value)
	{
		// Uses the default equality for T, so a reference type counts as changed only when the
		// reference differs.
		bool wasChanged = false;
		if(!EqualityComparer<T>.Default.Equals(field, value))
		{
			field = value;
			wasChanged = true;
		}

		
		if(wasChanged)
			Touch(obj, propertyName); 

		return wasChanged;
	}

	/// <summary>
	/// Touch the specified property. Automatically notifies TransientLinkHandlers of that the value has been changed externally from the property. 
	/// This is useful if the property is returning a List, and therefore cannot be set through Set<> but IS being set once and then mutated externally.
	/// </summary>
	public static void Touch(object obj, string propertyName)
	{
		// Objects that were never registered return null quietly; a registered object with an
		// unknown name logs an error.
		TransientLinkItem item = LookupItem(obj, propertyName);
		if(item != null && item.sigPropertyValueChanged != null)
		{
			item.sigPropertyValueChanged(item);
		}
	}
}

[AttributeUsage(AttributeTargets.All)]
public class TransientLinkField : System.Attribute
{

}
