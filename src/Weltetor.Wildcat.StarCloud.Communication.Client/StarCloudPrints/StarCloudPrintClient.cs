/*
 * Sends a create-print command over the channel held by BaseClient. Each request builds the
 * command, creates a service proxy on that channel, and runs the call through the base error
 * handler with auth headers and a fixed timeout. gRPC failures reach the caller as the shared
 * request exceptions and not as RpcException.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Serilog;
using Microsoft.Extensions.Options;

using Weltetor.Wildcat.Shared.Services;
using Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints.V0.Commands.Create;
using Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints;
using Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints.V0;
using ProtoBuf.Grpc.Client;

namespace Weltetor.Wildcat.StarCloud.Communication.Client.StarCloudPrints
{
    public class StarCloudPrintClient
        : BaseClient
        , IStarCloudPrintClient
    {
        private readonly TimeSpan _timeout;

        public StarCloudPrintClient(
            #region ** parameters

            IOptions<ClientOptions> options,
            ILogger logger

            #endregion ** parameters
            )
            : base(
                  options,
                  logger
                  )
        {
            // Every call from this client gets 60 seconds, and the caller's token can still cancel
            // it sooner.
            _timeout = TimeSpan.FromSeconds(60);
        }

        #region ** members

        public async Task<CreateStarCloudPrintCommandResponse> CreateStarCloudPrintAsync(

            #region ** parameters

            Guid outletId,
            
            Guid printerId,

            List<PrintModel> prints,

            IXCorrelationIdProvider correlationIdProvider,

            CancellationToken cancellationToken

            #endregion ** parameters
            )
        {
            CreateStarCloudPrintCommand command = new(
                outletId,
                printerId,
                prints);

            // A proxy is created for each call over the shared channel, and the channel, not the
            // proxy, is what Dispose releases.
            IStarCloudPrintService serviceClient = GrpcClientFactory.CreateGrpcService<IStarCloudPrintService>(
                _grpcChannel);

            // GetCallContext runs inside the lambda, so the timeout starts just before the request
            // is sent.
            return await ExecuteWithErrorHandlingAsync(
                async ()
                =>
                await serviceClient.CreateStarCloudPrintAsync(
                    command,
                    GetCallContext(correlationIdProvider, _timeout, cancellationToken)));
        }

        #endregion ** members
    }
}
