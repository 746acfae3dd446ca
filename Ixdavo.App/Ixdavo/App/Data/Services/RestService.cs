using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Text;
using Newtonsoft.Json;

namespace Ixdavo.App.Data.Services
{
	public class RestService
	{
		private readonly string _baseurl;
		private readonly HttpClient _client;

		#if DEBUG
			public static string Host = Environment.GetEnvironmentVariable("IXDAVO_API") ?? "https://www.groceries-api.example/";

		#else
		public static string Host = Environment.GetEnvironmentVariable("IXDAVO_API") ?? "https://www.groceries-api.example/";

		#endif


		public RestService(string baseurl)
		{
			_baseurl = baseurl;
			_client = new HttpClient();
			_client.MaxResponseContentBufferSize = 256000;

		}
		public async System.Threading.Tasks.Task<T> GetAsync<T>(string url, T onfail)
		{

			try
			{
				var response = await _client.GetAsync(Host + _baseurl + url);


				if (response.IsSuccessStatusCode)
				{

					var contents = await response.Content.ReadAsStringAsync();
					return JsonConvert.DeserializeObject<T>(contents);
				}




			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}


			return onfail;

		}

		public async System.Threading.Tasks.Task<T> DeleteAsync<T>(string url, T onfail)
		{

			try
			{
				var response = await _client.DeleteAsync(Host + _baseurl + url);


				if (response.IsSuccessStatusCode)
				{

					var contents = await response.Content.ReadAsStringAsync();
					return JsonConvert.DeserializeObject<T>(contents);
				}




			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}


			return onfail;

		}
		public async System.Threading.Tasks.Task<T> PostAsync<T>(string url, object data, T onfail)
		{
			var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");




			var response = await _client.PostAsync(Host + _baseurl + url, content);


			if (response.IsSuccessStatusCode)
			{

				var contents = await response.Content.ReadAsStringAsync();
				return JsonConvert.DeserializeObject<T>(contents);
			}


			return onfail;

		}

	}
}
