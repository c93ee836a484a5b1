using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using MobileClient.Core;
using Newtonsoft.Json.Linq;

namespace MobileClient.Service
{
	/// <summary>
	/// The records server's routes (JSON over HTTP; all but sign-in and bug reports need the token
	/// sign-in gave, as "Authorization: Bearer TOKEN"):
	/// POST api/signin {productKey, userName, password} → {token, application, userType};
	/// GET api/configuration; GET api/tables/NAME → [rows];
	/// POST api/tables/NAME {rows: [changed or added rows], deleted: [ids]};
	/// GET api/documents/ID → the file; POST api/bugreports {application, user, message, device, ...}.
	/// A refusal answers with its reason as text.
	/// </summary>
	public class RecordsServerClient
	{
		static readonly HttpClient http = new HttpClient();

		string token;

		public string BaseUrl { get; private set; }

		public RecordsServerClient(string baseUrl)
		{
			BaseUrl = baseUrl.TrimEnd('/') + "/";
		}

		public async Task<SignInResult> SignInAsync(string productKey, string userName, string password)
		{
			var body = new JObject { ["productKey"] = productKey, ["userName"] = userName, ["password"] = password };
			var answer = JObject.Parse(await SendAsync(HttpMethod.Post, "api/signin", body).ConfigureAwait(false));
			token = (string)answer["token"];
			return new SignInResult
			{
				Application = (string)answer["application"],
				UserType = (UserTypes)Enum.Parse(typeof(UserTypes), (string)answer["userType"] ?? "User", true),
			};
		}

		public Task<string> GetConfigurationAsync()
		{
			return SendAsync(HttpMethod.Get, "api/configuration", null);
		}

		public async Task<JArray> GetRowsAsync(string table)
		{
			return JArray.Parse(await SendAsync(HttpMethod.Get, "api/tables/" + Uri.EscapeDataString(table), null).ConfigureAwait(false));
		}

		public Task UploadAsync(string table, JArray rows, JArray deleted)
		{
			return SendAsync(HttpMethod.Post, "api/tables/" + Uri.EscapeDataString(table), new JObject { ["rows"] = rows, ["deleted"] = deleted });
		}

		public async Task<byte[]> GetDocumentAsync(string id)
		{
			using (var response = await http.SendAsync(CreateRequest(HttpMethod.Get, "api/documents/" + Uri.EscapeDataString(id), null)).ConfigureAwait(false))
			{
				await EnsureSuccessAsync(response).ConfigureAwait(false);
				return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
			}
		}

		public Task SendBugReportAsync(JObject report)
		{
			return SendAsync(HttpMethod.Post, "api/bugreports", report);
		}

		async Task<string> SendAsync(HttpMethod method, string path, JObject body)
		{
			using (var response = await http.SendAsync(CreateRequest(method, path, body)).ConfigureAwait(false))
			{
				await EnsureSuccessAsync(response).ConfigureAwait(false);
				return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			}
		}

		HttpRequestMessage CreateRequest(HttpMethod method, string path, JObject body)
		{
			var request = new HttpRequestMessage(method, BaseUrl + path);
			if (token != null)
				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
			if (body != null)
				request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
			return request;
		}

		static async Task EnsureSuccessAsync(HttpResponseMessage response)
		{
			if (!response.IsSuccessStatusCode)
			{
				var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				throw new ServerException(string.IsNullOrWhiteSpace(text) ? response.ReasonPhrase : text);
			}
		}
	}

	public class SignInResult
	{
		public string Application { get; set; }
		public UserTypes UserType { get; set; }
	}

	/// <summary>
	/// The records server refused a request; the message is its answer.
	/// </summary>
	public class ServerException : Exception
	{
		public ServerException(string message)
			: base(message)
		{
		}
	}
}
