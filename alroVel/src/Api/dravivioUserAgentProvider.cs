namespace alroVel.Api {
	public static class dravivioUserAgentProvider {
		/// <summary>
		/// The library name and version, sent with every HTTP request.
		/// </summary>
		public static string UserAgent {
			get { return "alroVel/" + typeof( dravivioUserAgentProvider ).Assembly.GetName().Version; }
		}
	}
}
