using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Api {
	/// <summary>
	/// An operation of the API whose response is a JSON array turned into T by the subclass.
	/// </summary>
	public abstract class dravivioApiOperation<T> {
		/// <summary>
		/// Standard ctor.
		/// </summary>
		/// <param name="loggedUser">Optional reference to logged user.</param>
		protected dravivioApiOperation( dravivioUser loggedUser ) {
		}

		/// <summary>
		/// Parses the response body, a JSON array, into the result.
		/// </summary>
		public T ParseResult( string responseBody ) {
			return ParseResultArray( JArray.Parse( responseBody ) );
		}

		protected abstract T ParseResultArray( JArray jsonArray );
	}
}
