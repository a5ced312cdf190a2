/*
 * Gives gRPC clients for one configured host a shared channel, per-call headers and uniform error
 * translation. Derived classes build a call context with basic auth, an optional correlation
 * header and a timeout, and wrap each service call in ExecuteWithErrorHandlingAsync. That handler
 * turns an RpcException into the shared request exceptions, using a JSON error model that the
 * server may put in the trailers. Dispose releases the channel.
 */
using Weltetor.Wildcat.Shared.Exceptions;
using Weltetor.Wildcat.Shared.Services;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using ProtoBuf.Grpc.Client;
using Serilog;
using System.Net;
using System.Text;

namespace Weltetor.Wildcat.StarCloud.Communication.Client
{
    public abstract class BaseClient
        : IDisposable
    {
        #region ** fields

        protected GrpcChannel _grpcChannel;
        private readonly ClientOptions _options;
        private readonly ILogger _logger;

        #endregion ** fields

        public BaseClient(IOptions<ClientOptions> options, ILogger logger)
        {
            ArgumentNullException.ThrowIfNull(options);

            _options = options?.Value;

            // GrpcClientFactory holds this flag statically, so it allows unencrypted HTTP/2 for
            // every client the factory creates in the process.
            GrpcClientFactory.AllowUnencryptedHttp2 = true;

            _grpcChannel = GrpcChannel.ForAddress(_options.Host);

            _logger = logger;
        }

        #region ** members

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The returned token fires on whichever comes first, the timeout or the caller's token.
        /// </summary>
        protected ProtoBuf.Grpc.CallContext GetCallContext(

            #region ** parameters

            IXCorrelationIdProvider correlationIdProvider,

            TimeSpan timeout,

            CancellationToken cancellationToken

            #endregion ** parameters
            )
        {
            // Basic scheme of "user:password": UserName "svc" and Password "pw" give "svc:pw",
            // which is sent as "Basic c3ZjOnB3".
            string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{_options.UserName}:{_options.Password}"));

            Metadata metadata = [
                new("Authorization", $"Basic {credentials}")
            ];

            if (correlationIdProvider.CorrelationId != null)
            {
                metadata.Add("X-Correlation-Id", correlationIdProvider.CorrelationId.ToString());
            }

            // The timeout counts from here and not from the start of the call, so build the
            // context right before the call.
            CancellationTokenSource timeoutCts = new();
            timeoutCts.CancelAfter(timeout);

            CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(
                timeoutCts.Token,
                cancellationToken);

            CallOptions options = new(
                headers: metadata,

                cancellationToken: linkedCts.Token);

            return new ProtoBuf.Grpc.CallContext(options);
        }
        /// <summary>
        /// RpcExceptions that are not mapped become a 424 FailedDependency RequestException with
        /// the gRPC message, and other exceptions are logged and rethrown unchanged.
        /// </summary>
        protected async Task<T> ExecuteWithErrorHandlingAsync<T>(Func<Task<T>> call)
        {
            try
            {
                return await call.Invoke();
            }
            catch (RpcException rpcException)
            {
                // An exception thrown inside this catch is not caught by the catch below, so
                // mapped exceptions propagate without a second log entry.
                HandleRpcException(rpcException);

                throw new RequestException(HttpStatusCode.FailedDependency, rpcException.Message);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Error executing call");

                throw;
            }
        }

        protected async Task ExecuteWithErrorHandlingAsync(Func<Task> call)
        {
            try
            {
                await call.Invoke();
            }
            catch (RpcException rpcException)
            {
                HandleRpcException(rpcException);

                throw new RequestException(HttpStatusCode.FailedDependency, rpcException.Message);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Error executing call");

                throw;
            }
        }


        protected virtual void Dispose(
            bool disposing)
        {
            if (disposing)
            {
                _grpcChannel?.Dispose();
            }
        }

        /// <summary>
        /// Reads the JSON ExceptionModel from the "applicationexception" trailer and throws the
        /// exception that matches the gRPC status. Without that trailer it only logs and returns,
        /// and the caller then throws the generic 424.
        /// </summary>
        void HandleRpcException(
            RpcException rpcException
            )
        {
            Metadata.Entry? entry = rpcException.Trailers.FirstOrDefault(m => m.Key == "applicationexception");

            if (entry != null)
            {
                ExceptionModel? exceptionModel = JsonConvert.DeserializeObject<ExceptionModel>(entry.Value);

                switch (rpcException.StatusCode)
                {
                    // 499 has no HttpStatusCode member, so it is cast from the number.
                    case StatusCode.Cancelled:

                        throw new RequestException((HttpStatusCode)499, exceptionModel.Message);

                    case StatusCode.InvalidArgument:

                        throw new BadRequestException(exceptionModel.ErrorCode, exceptionModel.Message, exceptionModel.AdditionalData);

                    case StatusCode.Unauthenticated:

                        throw new UnauthorizedException(exceptionModel.Message);

                    case StatusCode.NotFound:

                        throw new NotFoundException(exceptionModel.ErrorCode, exceptionModel.Message);

                    // Unavailable is reported as a lock on the object named by ObjectId and
                    // ObjectType, with the lock Timeout taken from the model.
                    case StatusCode.Unavailable:

                        throw new LockedException(exceptionModel.ObjectId, exceptionModel.ObjectType, exceptionModel.Timeout.Value);

                    default:

                        throw new RequestException(HttpStatusCode.FailedDependency, exceptionModel.Message, exceptionModel);
                }
            }

            _logger.Error(rpcException, "Error executing call");
        }

        #endregion ** members
    }

    /// <summary>
    /// Shape of the JSON error trailer; which fields are read depends on the gRPC status code.
    /// </summary>
    public class ExceptionModel
    {
        public Guid ErrorCode { get; set; }
        public string Message { get; set; }
        public object AdditionalData { get; set; }
        public Guid ObjectId { get; set; }
        public Type ObjectType { get; set; }
        public TimeSpan? Timeout { get; set; }
    }

    /// <summary>
    /// Bound through IOptions: Host is the channel address, and UserName and Password form the
    /// Authorization header sent on every call.
    /// </summary>
    public class ClientOptions
    {
        public string Host { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
