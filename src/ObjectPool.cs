/*
 * Scene-wide pool of prefab instances keyed by prefab name. Start fills one inactive buffer per
 * prefab under an ObjectPool container, then calls GridLoaderInit, so grid loading begins only
 * once the buffers exist. GetObjectForType hands objects out and PoolObject takes them back, both
 * matching by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPool : MonoBehaviour
{
	public static ObjectPool instance;
	
	public GameObject[] objectPrefabs;
	public List<GameObject>[] pooledObjects;
	public int[] amountToBuffer;
	public int defaultBufferAmount = 3;
	
	public GridLoader gridLoader;
	
	protected GameObject containerObject;

	void Awake()
	{
		instance = this;
	}
	
	void Start()
	{
		containerObject = new GameObject("ObjectPool");
		
		pooledObjects = new List<GameObject>[objectPrefabs.Length];
		
		int i = 0;
		foreach(GameObject objectPrefab in objectPrefabs)
		{
			pooledObjects[i] = new List<GameObject>();
			
			int bufferAmount;
			
			// amountToBuffer may be shorter than objectPrefabs; the extra prefabs use
			// defaultBufferAmount.
			if(i < amountToBuffer.Length) bufferAmount = amountToBuffer[i];
			else bufferAmount = defaultBufferAmount;
			
			for(int n = 0; n < bufferAmount; n++)
			{
				GameObject newObj = Instantiate(objectPrefab) as GameObject;
				// Instantiate adds "(Clone)" to the name; resetting it lets PoolObject match the
				// prefab.
				newObj.name = objectPrefab.name;
				PoolObject( newObj );
			}
			
			i++;
		}

		gridLoader.GridLoaderInit ();
	}
	
	/// <summary>
	/// Takes the first pooled instance, unparents it and activates it; an empty list instantiates
	/// only when onlyPooled is false. An unknown name, or an empty pool with onlyPooled true,
	/// returns null.
	/// </summary>
	public GameObject GetObjectForType( string objectType, bool onlyPooled )
	{
		for(int i = 0; i < objectPrefabs.Length; i++)
		{
			GameObject prefab = objectPrefabs[i];
			
			if(prefab.name == objectType)
			{
				if(pooledObjects[i].Count > 0)
				{
					GameObject pooledObject = pooledObjects[i][0];
					pooledObjects[i].RemoveAt(0);
					pooledObject.transform.parent = null;
					pooledObject.SetActiveRecursively(true);
					return pooledObject;
				}
				else if(!onlyPooled)
				{
					return Instantiate(objectPrefabs[i]) as GameObject;
				}
				break;
			}
		}
		return null;
	}
	
	/// <summary>
	/// An object whose name matches no prefab is left untouched.
	/// </summary>
	public void PoolObject( GameObject obj )
	{
		for(int i = 0; i < objectPrefabs.Length; i++)
		{
			if(objectPrefabs[i].name == obj.name)
			{
				obj.SetActiveRecursively(false);
				obj.transform.parent = containerObject.transform;
				pooledObjects[i].Add(obj);
				return;
			}
		}
	}
}
