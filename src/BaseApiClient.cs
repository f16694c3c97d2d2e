using GallaTor.Common;
using GallaTor.Net.Http.Exceptions;
using GallaTor.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Json;

namespace GallaTor.Net.Http;

/// <summary>
/// Client de base des APIs Lordaren.
/// </summary>
public abstract class BaseApiClient
{
	private readonly IServiceProvider _serviceProvider;

	private readonly ILogger _logger;

	/// <summary>
	/// Nom du client HTTP et de la configuration associée via le service <see cref="IHttpClientFactory"/>.
	/// </summary>
	public string? HttpClientName { get; set; }

	/// <summary>
	/// Informations du serveur HTTP actuellement configuré.
	/// </summary>
	public ServerInformation ServerInformation
	{
		get
		{
			// Every read of this property creates a new HttpClient from the factory and then drops
			// it. BaseAddress must be configured for the named or default client, otherwise the
			// null-forgiving access throws NullReferenceException.
			HttpClient httpClient = CreateClient();

			string adresseServeur = httpClient.BaseAddress!.Host;
			int portServeur = httpClient.BaseAddress.Port;
			bool isHttps = httpClient.BaseAddress.Scheme == "https";

			return new ServerInformation(adresseServeur, portServeur, isHttps);
		}
	}

	/// <summary>
	/// Logger utilisable dans les clients héritant.
	/// </summary>
	protected ILogger Logger => _logger;

	/// <summary>
	/// Constructeur.
	/// </summary>
	/// <param name="serviceProvider">Fournisseur de service depuis l'injection de dépendance.</param>
	public BaseApiClient(IServiceProvider serviceProvider)
	{
		_serviceProvider = serviceProvider;

		// The provider must register ILoggerFactory; if it is missing, the null-forgiving call
		// throws NullReferenceException at construction. The category is always BaseApiClient,
		// whatever the derived type is.
		var loggerFactory = serviceProvider.GetService<ILoggerFactory>();
		_logger = loggerFactory!.CreateLogger<BaseApiClient>();
	}

	/// <summary>
	/// Création d'un client HTTP.
	/// </summary>
	/// <param name="apiCall">Définition de l'appel à l'API (peut ajouter des entêtes HTTP).</param>
	/// <returns>Client HTTP</returns>
	protected HttpClient CreateClient(IApiCall apiCall)
	{
		HttpClient httpClient = CreateClient();

		// Headers specific to the call are added before PopulateHeaders runs. HttpHeaders.Add
		// appends values rather than replacing them, so a name set in both places is sent with
		// both values.
		if (apiCall.HttpHeaders.Count > 0)
		{
			foreach (var httpHeader in apiCall.HttpHeaders)
			{
				// DefaultRequestHeaders.Add validates the header name and throws for an invalid
				// one. Since CreateClient(apiCall) is called outside the try block, that exception
				// reaches the caller even when onError is set.
				httpClient.DefaultRequestHeaders.Add(httpHeader.Key, httpHeader.Value);
			}
		}

		// PopulateHeaders is implemented by the derived client and runs on every client creation,
		// after the headers of the call have been added.
		PopulateHeaders(httpClient);
		return httpClient;
	}

	private HttpClient CreateClient()
	{
		// IHttpClientFactory must be registered, for example through AddHttpClient; otherwise this
		// throws when the first client is created.
		var httpClientFactory = _serviceProvider.GetService<IHttpClientFactory>();

		HttpClient httpClient;
		// Both null and an empty name select the factory's default, unnamed client configuration.
		if (string.IsNullOrEmpty(HttpClientName))
		{
			httpClient = httpClientFactory!.CreateClient();
			_logger.LogTrace("Instanciation d'un client HTTP anonyme avec comme URI de base : {BaseAddress}.", httpClient.BaseAddress);
		}
		else
		{
			httpClient = httpClientFactory!.CreateClient(HttpClientName);
			_logger.LogTrace("Instanciation d'un client HTTP nommée '{Name}' avec comme URI de base : {BaseAddress}.", HttpClientName, httpClient.BaseAddress);
		}
		return httpClient;
	}

	/// <summary>
	/// Méthode de création des entêtes HTTP pour le client HTTP.
	/// </summary>
	/// <param name="httpClient">Client HTTP.</param>
	protected abstract void PopulateHeaders(HttpClient httpClient);

	#region InternalRequestEmptyAsync

	/// <summary>
	/// Méthode interne d'appel à l'API sans retour particulier.
	/// </summary>
	/// <param name="apiCall">Définition de l'appel.</param>
	/// <param name="onError">Méthode appellée en cas d'erreur.</param>
	/// <returns>Si pas d'erreur, retourne la réponse HTTP sinon <b>null</b>.</returns>
	/// <exception cref="ArgumentNullException"></exception>
	/// <exception cref="ProblemDetailsException"></exception>
	/// <exception cref="Exception"></exception>
	protected async Task<ApiEmptyResponse?> InternalRequestEmptyAsync(IApiCall apiCall, Action<ApiError>? onError = null)
	{
		ArgumentNullException.ThrowIfNull(apiCall);
		EndpointHelper.ThrowIfInvalid(apiCall);

		using HttpClient httpClient = CreateClient(apiCall);

		var request = new HttpRequestMessage
		{
			Method = apiCall.Method,
			RequestUri = new Uri(httpClient.BaseAddress!, apiCall.Endpoint),
		};

		try
		{
			await LogRequestAsync(request);

			// Only exceptions thrown while sending are caught, such as network failures, timeouts
			// or a ProblemDetailsException raised by a handler in the pipeline. A non-success
			// status code does not throw here, so it reaches ApiEmptyResponse unchanged.
			var response = await httpClient.SendAsync(request);
			return new ApiEmptyResponse(response);
		}
		catch (ProblemDetailsException ex)
		{
			// Without an error handler the exception is rethrown as is, so the caller sees the
			// original exception type and stack trace. With a handler, the error is logged, passed
			// to the handler, and the method returns null.
			if (onError is null)
				throw;

			LogProblemDetail(ex, request);
			onError(ApiError.FromProblemDetails(ex, request));
			return null;
		}
		catch (Exception ex)
		{
			if (onError is null)
				throw;

			LogUnhandledException(ex, request);
			onError(ApiError.FromUnhandledException(ex, request));
			return null;
		}
	}

	/// <summary>
	/// Méthode interne d'appel à l'API sans retour particulier.
	/// </summary>
	/// <typeparam name="TRequest">Type de l'objet attendu par l'API à l'envoi.</typeparam>
	/// <param name="apiCall">Définition de l'appel et de l'envoi.</param>
	/// <param name="onError">Méthode appellée en cas d'erreur.</param>
	/// <returns>Si pas d'erreur, retourne la réponse HTTP sinon <b>null</b></returns>
	/// <exception cref="ArgumentNullException"></exception>
	/// <exception cref="ProblemDetailsException"></exception>
	/// <exception cref="Exception"></exception>
	protected async Task<ApiEmptyResponse?> InternalRequestEmptyAsync<TRequest>(IRequestApiCall<TRequest> apiCall, Action<ApiError>? onError = null)
	{
		ArgumentNullException.ThrowIfNull(apiCall);
		EndpointHelper.ThrowIfInvalid(apiCall);

		using HttpClient httpClient = CreateClient(apiCall);

		// The payload is serialized into JSON content when the request is built, but the log below
		// receives the same payload object separately.
		var request = new HttpRequestMessage
		{
			Method = apiCall.Method,
			RequestUri = new Uri(httpClient.BaseAddress!, apiCall.Endpoint),
			Content = JsonContent.Create(apiCall.Payload),
		};

		try
		{
			await LogRequestAsync(request, apiCall.Payload);

			var response = await httpClient.SendAsync(request);
			return new ApiEmptyResponse(response);
		}
		catch (ProblemDetailsException ex)
		{
			if (onError is null)
				throw;

			LogProblemDetail(ex, request);
			onError(ApiError.FromProblemDetails(ex, request));
			return null;
		}
		catch (Exception ex)
		{
			if (onError is null)
				throw;

			LogUnhandledException(ex, request);
			onError(ApiError.FromUnhandledException(ex, request));
			return null;
		}
	}

	#endregion

	#region InternalRequestStringAsync

	/// <summary>
	/// Méthode interne d'appel à l'API avec retour <see cref="string"/>.
	/// </summary>
	/// <param name="apiCall">Définition de l'appel.</param>
	/// <param name="onError">Méthode appellée en cas d'erreur.</param>
	/// <returns>Si pas d'erreur, retourne la réponse HTTP sinon <b>null</b>.</returns>
	/// <exception cref="ArgumentNullException"></exception>
	/// <exception cref="ProblemDetailsException"></exception>
	/// <exception cref="Exception"></exception>
	protected async Task<ApiStringResponse?> InternalRequestStringAsync(IApiCall apiCall, Action<ApiError>? onError = null)
	{
		ArgumentNullException.ThrowIfNull(apiCall);
		EndpointHelper.ThrowIfInvalid(apiCall);

		using HttpClient httpClient = CreateClient(apiCall);

		var request = new HttpRequestMessage
		{
			Method = apiCall.Method,
			RequestUri = new Uri(httpClient.BaseAddress!, apiCall.Endpoint),
		};

		try
		{
			await LogRequestAsync(request);

			var response = await httpClient.SendAsync(request);
			return new ApiStringResponse(response);
		}
		catch (ProblemDetailsException ex)
		{
			if (onError is null)
				throw;

			LogProblemDetail(ex, request);
			onError(ApiError.FromProblemDetails(ex, request));
			return null;
		}
		catch (Exception ex)
		{
			if (onError is null)
				throw;

			LogUnhandledException(ex, request);
			onError(ApiError.FromUnhandledException(ex, request));
			return null;
		}
	}

	/// <summary>
	/// Méthode interne d'appel à l'API avec retour <see cref="string"/>.
	/// </summary>
	/// <typeparam name="TRequest">Type de l'objet attendu par l'API à l'envoi.</typeparam>
	/// <param name="apiCall">Définition de l'appel et de l'envoi.</param>
	/// <param name="onError">Méthode appellée en cas d'erreur.</param>
	/// <returns>Si pas d'erreur, retourne la réponse HTTP sinon <b>null</b></returns>
	/// <exception cref="ArgumentNullException"></exception>
	/// <exception cref="ProblemDetailsException"></exception>
	/// <exception cref="Exception"></exception>
	protected async Task<ApiStringResponse?> InternalRequestStringAsync<TRequest>(IRequestApiCall<TRequest> apiCall, Action<ApiError>? onError = null)
	{
		ArgumentNullException.ThrowIfNull(apiCall);
		EndpointHelper.ThrowIfInvalid(apiCall);

		using HttpClient httpClient = CreateClient(apiCall);

		var request = new HttpRequestMessage
		{
			Method = apiCall.Method,
			RequestUri = new Uri(httpClient.BaseAddress!, apiCall.Endpoint),
			Content = JsonContent.Create(apiCall.Payload),
		};

		try
		{
			await LogRequestAsync(request, apiCall.Payload);

			var response = await httpClient.SendAsync(request);
			return new ApiStringResponse(response);
		}
		catch (ProblemDetailsException ex)
		{
			if (onError is null)
				throw;

			LogProblemDetail(ex, request);
			onError(ApiError.FromProblemDetails(ex, request));
			return null;
		}
		catch (Exception ex)
		{
			if (onError is null)
				throw;

			LogUnhandledException(ex, request);
			onError(ApiError.FromUnhandledException(ex, request));
			return null;
		}
	}

	#endregion

	#region InternalRequestGuidAsync

	/// <summary>
	/// Méthode interne d'appel à l'API avec retour <see cref="Guid"/>.
	/// </summary>
	/// <param name="apiCall">Définition de l'appel.</param>
	/// <param name="onError">Méthode appellée en cas d'erreur.</param>
	/// <returns>Si pas d'erreur, retourne la réponse HTTP sinon <b>null</b>.</returns>
	/// <exception cref="ArgumentNullException"></exception>
	/// <exception cref="ProblemDetailsException"></exception>
	/// <exception cref="Exception"></exception>
	protected async Task<ApiGuidResponse?> InternalRequestGuidAsync(IApiCall apiCall, Action<ApiError>? onError = null)
	{
		ArgumentNullException.ThrowIfNull(apiCall);
		EndpointHelper.ThrowIfInvalid(apiCall);

		using HttpClient httpClient = CreateClient(apiCall);

		var request = new HttpRequestMessage
		{
			Method = apiCall.Method,
			RequestUri = new Uri(httpClient.BaseAddress!, apiCall.Endpoint),
		};

		try
		{
			await LogRequestAsync(request);

			var response = await httpClient.SendAsync(request);
			return new ApiGuidResponse(response);
		}
		catch (ProblemDetailsException ex)
		{
			if (onError is null)
				throw;

			LogProblemDetail(ex, request);
			onError(ApiError.FromProblemDetails(ex, request));
			return null;
		}
		catch (Exception ex)
		{
			if (onError is null)
				throw;

			LogUnhandledException(ex, request);
			onError(ApiError.FromUnhandledException(ex, request));
			return null;
		}
	}

	/// <summary>
	/// Méthode interne d'appel à l'API avec retour <see cref="Guid"/>.
	/// </summary>
	/// <typeparam name="TRequest">Type de l'objet attendu par l'API à l'envoi.</typeparam>
	/// <param name="apiCall">Définition de l'appel et de l'envoi.</param>
	/// <param name="onError">Méthode appellée en cas d'erreur.</param>
	/// <returns>Si pas d'erreur, retourne la réponse HTTP sinon <b>null</b></returns>
	/// <exception cref="ArgumentNullException"></exception>
	/// <exception cref="ProblemDetailsException"></exception>
	/// <exception cref="Exception"></exception>
	protected async Task<ApiGuidResponse?> InternalRequestGuidAsync<TRequest>(IRequestApiCall<TRequest> apiCall, Action<ApiError>? onError = null)
	{
		ArgumentNullException.ThrowIfNull(apiCall);
		EndpointHelper.ThrowIfInvalid(apiCall);

		using HttpClient httpClient = CreateClient(apiCall);

		var request = new HttpRequestMessage
		{
			Method = apiCall.Method,
			RequestUri = new Uri(httpClient.BaseAddress!, apiCall.Endpoint),
			Content = JsonContent.Create(apiCall.Payload),
		};

		try
		{
			await LogRequestAsync(request, apiCall.Payload);

			var response = await httpClient.SendAsync(request);
			return new ApiGuidResponse(response);
		}
		catch (ProblemDetailsException ex)
		{
			if (onError is null)
				throw;

			LogProblemDetail(ex, request);
			onError(ApiError.FromProblemDetails(ex, request));
			return null;
		}
		catch (Exception ex)
		{
			if (onError is null)
				throw;

			LogUnhandledException(ex, request);
			onError(ApiError.FromUnhandledException(ex, request));
			return null;
		}
	}

	#endregion

	#region InternalRequestJsonAsync

	/// <summary>
	/// Méthode interne d'appel à l'API avec retour Json.
	/// </summary>
	/// <typeparam name="TResponse">Type de l'objet de retour.</typeparam>
	/// <param name="apiCall">Définition de l'appel.</param>
	/// <param name="onError">Méthode appellée en cas d'erreur.</param>
	/// <returns>Si pas d'erreur, retourne la réponse HTTP sinon <b>null</b>.</returns>
	/// <exception cref="ArgumentNullException"></exception>
	/// <exception cref="ProblemDetailsException"></exception>
	/// <exception cref="Exception"></exception>
	protected async Task<ApiJsonResponse<TResponse>?> InternalRequestJsonAsync<TResponse>(IApiCall apiCall, Action<ApiError>? onError = null)
		where TResponse : class
	{
		ArgumentNullException.ThrowIfNull(apiCall);
		EndpointHelper.ThrowIfInvalid(apiCall);

		using HttpClient httpClient = CreateClient(apiCall);

		var request = new HttpRequestMessage
		{
			Method = apiCall.Method,
			RequestUri = new Uri(httpClient.BaseAddress!, apiCall.Endpoint),
		};

		try
		{
			await LogRequestAsync(request);

			var response = await httpClient.SendAsync(request);
			return new ApiJsonResponse<TResponse>(response);
		}
		catch (ProblemDetailsException ex)
		{
			if (onError is null)
				throw;

			LogProblemDetail(ex, request);
			onError(ApiError.FromProblemDetails(ex, request));
			return null;
		}
		catch (Exception ex)
		{
			if (onError is null)
				throw;

			LogUnhandledException(ex, request);
			onError(ApiError.FromUnhandledException(ex, request));
			return null;
		}
	}

	/// <summary>
	/// Méthode interne d'appel à l'API avec retour Json.
	/// </summary>
	/// <typeparam name="TRequest">Type de l'objet attendu par l'API à l'envoi.</typeparam>
	/// <typeparam name="TResponse">Type de l'objet de retour.</typeparam>
	/// <param name="apiCall">Définition de l'appel et de l'envoi.</param>
	/// <param name="onError">Méthode appellée en cas d'erreur.</param>
	/// <returns>Si pas d'erreur, retourne la réponse HTTP sinon <b>null</b></returns>
	/// <exception cref="ArgumentNullException"></exception>
	/// <exception cref="ProblemDetailsException"></exception>
	/// <exception cref="Exception"></exception>
	protected async Task<ApiJsonResponse<TResponse>?> InternalRequestJsonAsync<TRequest, TResponse>(IRequestApiCall<TRequest> apiCall, Action<ApiError>? onError = null)
		where TResponse : class
	{
		ArgumentNullException.ThrowIfNull(apiCall);
		EndpointHelper.ThrowIfInvalid(apiCall);

		using HttpClient httpClient = CreateClient(apiCall);

		var request = new HttpRequestMessage
		{
			Method = apiCall.Method,
			RequestUri = new Uri(httpClient.BaseAddress!, apiCall.Endpoint),
			Content = JsonContent.Create(apiCall.Payload),
		};

		try
		{
			await LogRequestAsync(request, apiCall.Payload);

			var response = await httpClient.SendAsync(request);
			return new ApiJsonResponse<TResponse>(response);
		}
		catch (ProblemDetailsException ex)
		{
			if (onError is null)
				throw;

			LogProblemDetail(ex, request);
			onError(ApiError.FromProblemDetails(ex, request));
			return null;
		}
		catch (Exception ex)
		{
			if (onError is null)
				throw;

			LogUnhandledException(ex, request);
			onError(ApiError.FromUnhandledException(ex, request));
			return null;
		}
	}

	#endregion

	#region Logging techniques

	private void LogProblemDetail(ProblemDetailsException ex, HttpRequestMessage request)
	{
		// The check skips building the detailed message when the Error level is disabled.
		if (!_logger.IsEnabled(LogLevel.Error))
			return;

		_logger.LogError("Client HTTP : Une erreur s'est produite suite à l'envoi d'une requête {Method} à l'adresse {Uri}.\nErreur : {message}",
			request.Method,
			request.RequestUri,
			ex.ToDetailledMessage());
	}

	private void LogUnhandledException(Exception ex, HttpRequestMessage request)
	{
		if (!_logger.IsEnabled(LogLevel.Error))
			return;

		_logger.LogError("Client HTTP : Une erreur inattendue lors du processus d'envoi d'une requête {Method} à l'adresse {Uri}.\nErreur : {message}",
			request.Method,
			request.RequestUri,
			ex.ToString());
	}

	/// <summary>
	/// A null payload sends the log down the "Content : null" branch, so this overload never
	/// touches request.Content.
	/// </summary>
	private async Task LogRequestAsync(HttpRequestMessage request) => await LogRequestAsync<object?>(request, null);

	private async Task LogRequestAsync<TRequest>(HttpRequestMessage request, TRequest? payload)
	{
		// Returning early here avoids serializing the payload or reading the content when Debug
		// logging is off.
		if (!_logger.IsEnabled(LogLevel.Debug))
			return;

		// A payload that is null in the request overloads is also logged as "Content : null", even
		// though JsonContent still sends a body.
		if (payload is null)
		{
			_logger.LogDebug("Client HTTP : Envoi d'une requête {Method} à l'adresse {Uri}.\nContent : null",
				request.Method,
				request.RequestUri);
		}
		else
		{
			string payloadText;

			// Content is never null here, because a payload is only passed by the overloads that
			// also set Content with JsonContent.Create. When the media type is "application/json",
			// the payload object is serialized for the log rather than reading the content stream.
			string? contentTypeMedia = request.Content!.Headers.ContentType?.MediaType;
			if (contentTypeMedia == "application/json")
				payloadText = _logger.ConvertToJsonForLog(payload);	
			else
			{
				// Lecture du flux...
				payloadText = await request.Content.ReadAsStringAsync();
			}

			_logger.LogDebug("Client HTTP : Envoi d'une requête {Method} à l'adresse {Uri}.\nContent : {contenu}",
				request.Method,
				request.RequestUri,
				payloadText);
		}
	}

	#endregion
}
