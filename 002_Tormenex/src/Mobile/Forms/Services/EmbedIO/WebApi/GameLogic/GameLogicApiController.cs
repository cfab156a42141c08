/*
 * Serves the POST routes of the local EmbedIO server, each of which reads its JSON body through
 * EmbedIOLocalHttpServer.DeserializeRequestJson. Ticket verification either parses QR text or asks
 * the remote player service. Investigation lookup and installation state come from the data store.
 * The invoke route calls a public method on one of the services registered in the constructor,
 * chosen by a case-insensitive name. It converts the JSON arguments to the method's parameter
 * types and, for an async method, awaits the task and returns its value.
 */
using Newtonsoft.Json;
using Tormenex.Mobile.Forms.Services.TeamPlayerAuthentication;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reactive;
using System.Threading.Tasks;
using Tormenex.Mobile.Forms.Services.EmbedIO.Tasks;
using Tormenex.Mobile.Forms.Services.EmbedIO.WebApi.GameLogic.Dto;
using Tormenex.Mobile.Forms.Services.UserInvestigation;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;

namespace Tormenex.Mobile.Forms.Services.EmbedIO.WebApi.GameLogic
{
    public class GameLogicApiController : WebApiController
    {
        private readonly TeamPlayerAuthentication.TeamPlayerAuthentication _teamPlayerAuthentication;

        private readonly FrontendPlayerAppServiceClient _frontendPlayerAppServiceClient;
        private readonly IGameService _gameService;
        private readonly InvestigationDataStore.InvestigationDataStore _investigationDataStore;
        private readonly InstallInvestigationPackageTask _installInvestigationPackageTask;
        private readonly IUserInvestigationService _userInvestigationService;
        private readonly StartSceneTask _startSceneTask;
        private readonly INfcService _nfcService;

        /// <summary>
        /// Maps the Service names that callers send to objects; only the entries added in the
        /// constructor can be reached through invoke.
        /// </summary>
        private readonly Dictionary<string, object> _services = new Dictionary<string, object>();

        public GameLogicApiController(TeamPlayerAuthentication.TeamPlayerAuthentication teamPlayerAuthentication,
            FrontendPlayerAppServiceClient frontendPlayerAppServiceClient,
            IGameService gameService,
            InvestigationDataStore.InvestigationDataStore investigationDataStore,
            InstallInvestigationPackageTask installInvestigationPackageTask,
            IUserInvestigationService userInvestigationService,
            StartSceneTask startSceneTask,
            INfcService nfcService)
        {
            _teamPlayerAuthentication = teamPlayerAuthentication;
            _frontendPlayerAppServiceClient = frontendPlayerAppServiceClient;
            _gameService = gameService;
            _investigationDataStore = investigationDataStore;
            _installInvestigationPackageTask = installInvestigationPackageTask;
            _userInvestigationService = userInvestigationService;
            _startSceneTask = startSceneTask;
            _nfcService = nfcService;
            // A service added here exposes every public method declared on its runtime type to
            // invoke; Dictionary.Add throws if a key is repeated.
            _services.Add("frontendPlayerAppServiceClient", _frontendPlayerAppServiceClient);
            _services.Add("gameService", _gameService);
            _services.Add("investigationDataStore", _investigationDataStore);
            _services.Add("installInvestigationPackageTask", _installInvestigationPackageTask);
            _services.Add("startSceneTask", _startSceneTask);
            _services.Add("nfcService", _nfcService);
            _services.Add("userInvestigationService",_userInvestigationService);
        }

        [Route(HttpVerbs.Post, "/verifyTicket")]
        public async Task<VerifyTicketOutput> VerifyTicket()
        {
            var result = new VerifyTicketOutput();
            var input = await HttpContext.GetRequestDataAsync<VerifyTicketInput>(
                Tormenex.Mobile.Forms.Services.EmbedIO.EmbedIOLocalHttpServer.DeserializeRequestJson<VerifyTicketInput>);

            // When QR text is present it alone decides the result: it is deserialized directly
            // into the output with no remote check, and malformed JSON instead yields a fresh
            // result marked Invalid.
            if (!string.IsNullOrWhiteSpace(input.QrCodeData))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<VerifyTicketOutput>(input.QrCodeData);
                }
                catch (Exception)
                {
                    result.Invalid = true;
                }
                return result;
            }

            // If either field is blank, the default result is returned: Invalid is false and every
            // id and name is null.
            if (string.IsNullOrWhiteSpace(input.TicketIdentifier) ||
                string.IsNullOrWhiteSpace(input.TicketPassword))
            {
                return result;
            }
                
            var getTicketInfoOutput = await _frontendPlayerAppServiceClient.GetTicketDetails(new GetTicketDetailsInput
            {
                TicketIdentifier = input.TicketIdentifier,
                TicketPassword = input.TicketPassword
            });
            // InvestigationTitle is not copied here, so it stays null on this path.
            result.Invalid = getTicketInfoOutput.Invalid;
            result.InvestigationId = getTicketInfoOutput.InvestigationId;
            result.TeamPlayerId = getTicketInfoOutput.TeamPlayerId;
            result.InvestigationName= getTicketInfoOutput.InvestigationName;
            
            result.PlayerName = getTicketInfoOutput.PlayerName;
            result.PlayerSurname = getTicketInfoOutput.PlayerSurname;
            result.TeamName = getTicketInfoOutput.TeamName;
            return result;
        }
        
        [Route(HttpVerbs.Post, "/getInvestigation")]
        public async Task<object> GetInvestigation()
        {
            var input = await HttpContext.GetRequestDataAsync<GetInvestigationInput>(
                Tormenex.Mobile.Forms.Services.EmbedIO.EmbedIOLocalHttpServer.DeserializeRequestJson<GetInvestigationInput>);
            // Online first reloads the available investigations from the remote source; otherwise
            // the list already in the store is searched.
            if (input.Online)
            {
                await _investigationDataStore.LoadAvailableInvestigations();
            }
            var investigations = await _investigationDataStore.GetInvestigations();
            // Returns null when no investigation has the requested Id.
            return investigations.FirstOrDefault(o => o.Id == input.Id);
        }

        [Route(HttpVerbs.Post, "/getInvestigationLocalInstallationState")]
        public async Task<object> GetInvestigationLocalInstallationState()
        {
            var input = await HttpContext.GetRequestDataAsync<GetInvestigationInput>(
                Tormenex.Mobile.Forms.Services.EmbedIO.EmbedIOLocalHttpServer.DeserializeRequestJson<GetInvestigationInput>);
            // The installation state is returned directly, with nothing further awaited after the
            // body is read.
            return _investigationDataStore.GetInvestigationLocalInstallationState(input.Id);
        }

        [Route(HttpVerbs.Post, "/invoke")]
        public async Task<object> Invoke()
        {
            var input = await HttpContext.GetRequestDataAsync<InvokeInput>(
                Tormenex.Mobile.Forms.Services.EmbedIO.EmbedIOLocalHttpServer.DeserializeRequestJson<InvokeInput>);
            object result;

            // An unknown Service name makes the dictionary indexer throw KeyNotFoundException.
            var service = _services[input.Service];
            // DeclaredMethods lists only methods declared on the runtime type itself, not
            // inherited ones, and includes public property accessors such as get_ methods.
            var publicMethods = service.GetType().GetTypeInfo().DeclaredMethods
                .Where(o => o.IsPublic)
                .ToList();
            // For example, Service installInvestigationPackageTask with Method "execute" and one
            // parameter matches Execute(Guid), because the name is compared case-insensitively and
            // the parameter count matches.
            var method = publicMethods
                .FirstOrDefault(o => string.Equals(o.Name, input.Method, StringComparison.InvariantCultureIgnoreCase)
                                     && o.GetParameters().Length == (input.Parameters?.Count ?? 0));
            // If no method has that name and argument count, the first method with the name is
            // taken; if none has the name, method is null and GetParameters throws.
            if (method == null)
                method = publicMethods
                    .FirstOrDefault(o => string.Equals(o.Name, input.Method, StringComparison.InvariantCultureIgnoreCase));


            var methodParameters = method.GetParameters();
            // For Execute(Guid) given a string, a string is not assignable to Guid, so
            // Guid.Parse(string) converts it. For an int parameter given the JSON number 5, the
            // long is not assignable and is not a string, so JToken conversion yields the int 5.
            var parameters = (input.Parameters ?? new List<object>()).Select((o, i) =>
                {
                    var parameterType = methodParameters.ElementAtOrDefault(i)?.ParameterType;
                    if (o == null || parameterType.IsAssignableFrom(o.GetType()))
                        return o;
                    // A text is parsed by the type's Parse; a JSON number (a long) or object, or a
                    // type with no Parse, is converted to the parameter's type.
                    var parse = o is string ? parameterType.GetMethod("Parse", new[] { typeof(string) }) : null;
                    return parse != null ? parse.Invoke(null, new [] { o }) : JToken.FromObject(o).ToObject(parameterType);
                })
                .ToArray();
            // With fewer arguments than the method takes, Invoke throws
            // TargetParameterCountException. An exception thrown synchronously by the method
            // arrives wrapped in TargetInvocationException.
            var methodResult = method.Invoke(service, parameters);
            if (methodResult is Task)
            {
                var task = methodResult as Task;
                await task.ConfigureAwait(false);
                // The declared return type tells Task<T> from plain Task; Result is read through
                // reflection because T is unknown here, and it does not block since the task has
                // already completed.
                result = method.ReturnType.IsGenericType
                    ? task.GetType().GetProperty("Result").GetValue(task)
                    : null;
            }
            else
            {
                // A synchronous method's value is returned as is, and a void method gives null.
                result = methodResult;
            }

            return result;
        }
    }
}
