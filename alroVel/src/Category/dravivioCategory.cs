using System;
using alroVel.Synchronization;
using System.Xml.Serialization;

namespace alroVel.Category {
	/// <summary>
	/// Category data kept locally and refreshed from the server through Update. Order defaults to
	/// -1 until it is set from the list position.
	/// </summary>
	public class dravivioCategory {
		/// <summary>
		/// Id of the category
		/// </summary>
		[XmlAttribute]
		[dravivioSynchronizationMark(false)]
		public int Id { get; set; }

		/// <summary>
		/// Name of the category
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Description of the category
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// URL of picture of the category
		/// </summary>
		public string Picture { get; set; }

		/// <summary>
		/// Updates properties from values in downloaded.
		/// </summary>
		/// <param name="downloaded">Object containing new values.</param>
		public void Update( dravivioCategory downloaded ) {
			// Copies values from the downloaded object into this one. The Id is marked with
			// synchronization mark false, which the helper may use to treat it differently.
			dravivioUpdateHelper.UpdateFromObject( this, downloaded );
		}

		/// <summary>
		/// Order of the category
		/// </summary>
		[XmlAttribute]
		public int Order { get; set; } = -1;
	}
}
