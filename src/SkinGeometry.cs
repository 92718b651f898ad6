/*
 * Shows the objects tied to one named skin and hides the rest. Start hides all of them unless
 * UpdateGeometryForSkin has already run, so a skin chosen before Start is kept.
 */
using UnityEngine;

public class SkinGeometry : MonoBehaviour
{
	[System.Serializable]
	public class PairObjectSkin
	{
		public GameObject obj;
        public string skinName = string.Empty;
	}
	public PairObjectSkin[] skinObjects;
    private bool paintjobSet;
	
	void Start()
	{
        if ( !paintjobSet )
        {
            foreach ( PairObjectSkin pair in skinObjects )
                pair.obj.SetActive( false );
        }
	}
	
    public void UpdateGeometryForSkin( string skinName )
    {
        for ( int i = 0; i < skinObjects.Length; ++i )
        {
            bool isActive = ( skinObjects[i].skinName == skinName );
            skinObjects[i].obj.SetActive( isActive );
        }
        paintjobSet = true;
    }
}
