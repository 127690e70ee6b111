/*
 * On Start, Class1 wraps a JSON array of tag lists and URLs in an object, parses it into JsonI
 * with JsonUtility and logs both the text and the element count.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Assets.OBVOVAN.Scripts.TestMesh
{
   public class JsonI
    {
        public List<JsonMass> jsonMass;
    }

	[System.Serializable]
	public class JsonMass
	{
		public List<string> tags;
		public string url;
	}
	public class Class1 : MonoBehaviour
	{
		public string j = @"[{""tags"": [""witch"",""hunter"",""vampire"",""werewolf"",""character"",""male"",""female""],""url"": ""images/avatars/a1.png""},{""tags"": [""witch"",""hunter"",""vampire"",""werewolf"",""character"",""male"",""female""],""url"": ""images/avatars/a2.png""},{""tags"": [""vampire"",""group"",""gerb""],""url"": ""images/gerbs/vampir3.png""}]";
		public void Start()
		{
			// JsonUtility cannot parse a top-level array, so the array is wrapped under a key that
			// must match the field name jsonMass. With the default j, the count logged is 3.
			string s = "{\"jsonMass\":" + j + "}";
			Debug.Log(s);
			JsonI jmass = JsonUtility.FromJson<JsonI>(s);
			Debug.Log(jmass.jsonMass.Count);
		}
	}
}
