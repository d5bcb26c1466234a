using System;
using System.Collections.Generic;

namespace alroVel.Device {
	/// <summary>
	/// Reports only the moment a key goes from valid to invalid, so repeated invalid readings are
	/// reported once.
	/// </summary>
	public class dravivioValidCheckHelper<TKey> {
		private Dictionary<TKey, bool> lastValid = new Dictionary<TKey, bool>();

		/// <summary>
		/// Checks device new invalid state for specified key.
		/// Key should be unique per some collection.
		/// </summary>
		/// <param name="key">Unique device key.</param>
		/// <param name="isValid">true if current value is valid, otherwise false.</param>
		/// <returns>True if current value is invalid and last value was valid, otherwise false.</returns>
		public bool CheckNewInvalid( TKey key, bool isValid ) {
			bool valid;
			if( !lastValid.TryGetValue( key, out valid ) ) {
				// An unseen key counts as valid, so its first invalid reading is reported.
				valid = true;
			}
			if( isValid ) {
				if( !valid ) {
					lastValid[key] = true;
				}
				return false;
			}
			if( !valid ) {
				return false;
			}
			lastValid[key] = false;
			return true;
		}

		/// <summary>
		/// A lazy iterator, so the state changes only when the result is enumerated. Null values
		/// give an empty sequence.
		/// </summary>
		public IEnumerable<TValue> GetNewInvalidValues<TValue>( IEnumerable<TValue> values, Func<TValue, TKey> keyFunc ) where TValue : IValidatable {
			if( values == null )
				yield break;
			foreach( TValue val in values ) {
				if( CheckNewInvalid( keyFunc( val ), val.IsValid ) )
					yield return val;
			}
		}
	}
}
