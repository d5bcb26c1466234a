using System.Collections.Generic;
using System.Text;
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Category {
	/// <summary>
	/// Abstract dravivioApiOperation for GetCategories operation.
	/// </summary>
	public abstract class dravivioApiOperationGetCategories: dravivioApiOperation<List<alroVel.Category.dravivioCategory>> {
		/// <summary>
		/// Standard ctor.
		/// </summary>
		/// <param name="loggedUser">Optional reference to logged user.</param>
		public dravivioApiOperationGetCategories( dravivioUser loggedUser ) : base( loggedUser ) { }

		/// <summary>
		/// Parses value of returned data to strongly typed list
		/// </summary>
		/// <param name="jsonArray">JSON response</param>
		/// <returns>Strongly typed list of items</returns>
		protected override List<alroVel.Category.dravivioCategory> ParseResultArray( JArray jsonArray ) {
			// Shared counter so each category gets its position in the response array as Order,
			// starting at 0. The lambda captures it, so the list parser is assumed to call the
			// lambda in array order.
			int order = 0;
			return dravivioJsonConvertor.ParseList( jsonArray, j => ParseCategory( j, ref order ) );
		}

		/// <summary>
		/// Order is post-incremented per parsed item, so for three items the orders are 0, 1 and 2.
		/// </summary>
		private dravivioCategory ParseCategory( JObject json, ref int order ) {
			return new dravivioCategory() {
				Id = dravivioJsonConvertor.GetInt( json, "id" ),
				Name = dravivioJsonConvertor.GetString( json, "name" ),
				Description = dravivioJsonConvertor.GetString( json, "description" ),
				Picture = dravivioJsonConvertor.GetString( json, "picture" ),
				Order = order++
			};
		}
	}
}
