/*
 * Extends WebClient so each request it creates gets a timeout in milliseconds, two seconds unless
 * Timeout is changed beforehand.
 */
namespace LANLERA
{
	using System;
	using System.Net;

	class WebClientWithTimeout : WebClient
	{
		private int timeout = 2000;

		public int Timeout
		{
			get { return this.timeout; }
			set { this.timeout = value; }
		}

		protected override WebRequest GetWebRequest(Uri uri)
		{
			WebRequest w = base.GetWebRequest(uri);
			w.Timeout = timeout;
			return w;
		}
	}
}
