using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace alroVel.Api {
	public static class dravivioJsonConvertor {
		/// <summary>
		/// Calls parse for each object of the array, in array order.
		/// </summary>
		public static List<T> ParseList<T>( JArray jsonArray, Func<JObject, T> parse ) {
			var result = new List<T>( jsonArray.Count );
			foreach( JToken item in jsonArray ) {
				result.Add( parse( (JObject)item ) );
			}
			return result;
		}

		/// <summary>
		/// A missing or null value gives 0.
		/// </summary>
		public static int GetInt( JObject json, string name ) {
			JToken token = json[name];
			return token == null || token.Type == JTokenType.Null ? 0 : (int)token;
		}

		/// <summary>
		/// A missing or null value gives null.
		/// </summary>
		public static string GetString( JObject json, string name ) {
			return (string)json[name];
		}
	}
}
