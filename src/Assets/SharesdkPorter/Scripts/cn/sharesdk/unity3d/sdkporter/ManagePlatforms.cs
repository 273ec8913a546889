/*
 * A Unity component whose empty Start gives it no behaviour.
 */
using UnityEngine;

namespace cn.sharesdk.unity3d.sdkporter
{
	public class ManagePlatforms : MonoBehaviour {	
		void Start () 
		{
		}
	}
}
