/*
 * Calls the backend's player HTTP API. The constructor sets a tenant header and a 20-second
 * timeout on the shared HttpClient. Each method builds a URL under Constants.Backend.ApiBaseUrl
 * and calls Get or Post on HttpServiceClient, typed to AbpResponseWrapper, then returns only the
 * wrapper's Result. The Success, UnAuthorizedRequest and Error fields are not examined here.
 * Bearer tokens go into the shared default headers, so a token set by GetProfile or
 * SendGameResults stays on every later request through the same HttpClient. The admin API key
 * comes from Akavache's secure cache.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Web;
using Akavache;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto;

namespace Tormenex.Mobile.Forms.Services.FrontendPlayerAppService
{
    public class FrontendPlayerAppServiceClient
    {
        /// <summary>
        /// Shared instance: header and timeout changes made here affect every request sent through
        /// its HttpClient.
        /// </summary>
        private readonly HttpServiceClient _httpServiceClient;

        public FrontendPlayerAppServiceClient(HttpServiceClient httpServiceClient)
        {
            _httpServiceClient = httpServiceClient;

            // Every request sent through this HttpClient carries the tenant id header, not just
            // the ones this class makes.
            _httpServiceClient.HttpClient.DefaultRequestHeaders.Add("Abp.TenantId",
                $"{Constants.Backend.TenantId}");

            _httpServiceClient.HttpClient.Timeout = TimeSpan.FromSeconds(20);
        }

        public async Task<AuthenticateOutput> Authenticate(string username, string password)
        {
            var url = $"{Constants.Backend.ApiBaseUrl}/api/tokenauth/authenticate";

            // The anonymous type's member names username, password and tenancyName are the fields
            // the POST body is built from.
            var authenticateInput = new
            {
                username,
                password,
                tenancyName = Constants.Backend.TenancyName
            };
            var responseWrapperResult = await _httpServiceClient.Post<AbpResponseWrapper<AuthenticateOutput>>(new Uri(url), authenticateInput);
            return responseWrapperResult.Result;
        }

        public async Task<PlayerProfileDto> GetProfile(string authToken)
        {
            var url = $"{Constants.Backend.ApiBaseUrl}/api/services/app/frontendPlayer/getProfile";

            // The Authorization header is set on the shared defaults rather than on this one
            // request, so it persists for later calls such as GetAvailableInvestigations.
            _httpServiceClient.HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            var responseWrapperResult = await _httpServiceClient.Get<AbpResponseWrapper<PlayerProfileDto>>(new Uri(url));
            return responseWrapperResult.Result;
        }

        public async Task<List<InvestigationDto>> GetAvailableInvestigations()
        {
            // GetOrCreateObject stores and returns an empty string when no AdminApiKey is cached,
            // and the ?? "" covers a null cached value. In both cases the adminApiKey parameter is
            // sent empty.
            var url =
                $"{Constants.Backend.ApiBaseUrl}/api/services/app/frontendPlayer/" +
                $"getAvailableInvestigations" +
                $"?adminApiKey={HttpUtility.UrlEncode(await BlobCache.Secure.GetOrCreateObject("AdminApiKey", () => "") ?? "")}";

            var responseWrapperResult = await  _httpServiceClient.Get<AbpResponseWrapper<List<InvestigationDto>>>(new Uri(url));
            return responseWrapperResult.Result;
        }

        public async Task<InvestigationDefinitionPackageDto> GetLatestInvestigationPackage(Guid investigationId)
        {
            // The Guid is written in its default hyphenated form. The package format version comes
            // from Constants, not from the caller.
            var url =
                $"{Constants.Backend.ApiBaseUrl}/api" +
                $"/services/app/frontendPlayer" +
                $"/getLatestInvestigationPackage" +
                $"?investigationId={HttpUtility.UrlEncode($"{investigationId}")}" +
                $"&packageFormatVersion={HttpUtility.UrlEncode($"{Constants.Backend.PackageFormatVersion}")}" +
                $"&adminApiKey={HttpUtility.UrlEncode(await BlobCache.Secure.GetOrCreateObject("AdminApiKey", () => "") ?? "")}";

            var responseWrapperResult = await _httpServiceClient.Get<AbpResponseWrapper<InvestigationDefinitionPackageDto>>(new Uri(url));
            return responseWrapperResult.Result;
        }

        public async Task<SendGameResultsOutput> SendGameResults(SendGameResultsInput input, string authToken = null)
        {
            // With a null or blank token the Authorization header is left unchanged, so any token
            // set by an earlier call is still sent.
            if (!string.IsNullOrWhiteSpace(authToken))
            {
                _httpServiceClient.HttpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", authToken);
            }

            var responseWrapperResult =
                await
                    _httpServiceClient
                        .Post<AbpResponseWrapper<SendGameResultsOutput>>(
                            new Uri($"{Constants.Backend.ApiBaseUrl}/api/services/app/frontendPlayer/sendGameResults"), input);
            return responseWrapperResult.Result;
        }

        public async Task<GetTicketDetailsOutput> GetTicketDetails(GetTicketDetailsInput input)
        {
            // HttpUtility.UrlEncode returns null for a null input, and interpolation turns that
            // into an empty value.
            var url =
                $"{Constants.Backend.ApiBaseUrl}/api/services/app/frontendPlayer/getTicketDetails" +
                $"?ticketIdentifier={HttpUtility.UrlEncode(input.TicketIdentifier)}" +
                $"&ticketPassword={HttpUtility.UrlEncode(input.TicketPassword)}";

            var responseWrapperResult = await _httpServiceClient.Get<AbpResponseWrapper<GetTicketDetailsOutput>>(new Uri(url));
            return responseWrapperResult.Result;
        }
    }
}
