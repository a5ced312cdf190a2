/*
 * Integration tests that host a RecordingStarCloudPrintService on an in-process HTTP/2 Kestrel
 * server on a free loopback port and point a real StarCloudPrintClient at it. They check what the
 * client sends (command fields, basic-auth and correlation-id headers) and how it turns gRPC
 * errors with an "applicationexception" JSON entry into the shared exception types. xUnit builds a
 * new instance per test, so each test gets its own server and recorder; InitializeAsync runs
 * before each test and DisposeAsync after it.
 */
using System.Net;
using System.Text;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Server;
using Serilog.Core;
using Weltetor.Wildcat.Shared.Exceptions;
using Weltetor.Wildcat.Shared.Services;
using Weltetor.Wildcat.StarCloud.Communication.Client.StarCloudPrints;
using Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints;
using Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints.V0;
using Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints.V0.Commands.Create;
using Xunit;

namespace Weltetor.Wildcat.StarCloud.Communication.Client.Tests
{
    public class StarCloudPrintClientTests
        : IAsyncLifetime
    {
        #region ** fields

        /// <summary>
        /// The test reads this instance after a call to see what the server received, so the server
        /// must use this very object.
        /// </summary>
        private readonly RecordingStarCloudPrintService _service = new();
        private WebApplication _app;
        private StarCloudPrintClient _client;

        #endregion ** fields

        #region ** members

        public async Task InitializeAsync()
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            // Port 0 lets the OS choose a free port, and HTTP/2 only is needed because gRPC over
            // plain HTTP cannot negotiate the protocol.
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0, listen => listen.Protocols = HttpProtocols.Http2));
            builder.Services.AddCodeFirstGrpc();
            // Registered as a singleton so the gRPC host resolves the instance above instead of
            // creating a new service per call.
            builder.Services.AddSingleton(_service);

            _app = builder.Build();
            _app.MapGrpcService<RecordingStarCloudPrintService>();
            await _app.StartAsync();

            _client = new StarCloudPrintClient(
                Options.Create(new ClientOptions { Host = _app.Urls.First(), UserName = "alice", Password = "secret" }),
                Logger.None);
        }

        public async Task DisposeAsync()
        {
            // The client is disposed before the server it talks to is shut down.
            _client.Dispose();

            await _app.DisposeAsync();
        }

        /// <summary>
        /// The two cases cover a set correlation id and a null one, for which no x-correlation-id
        /// header is expected, so GetValue returns null.
        /// </summary>
        [Theory]
        [InlineData("6f1d3c2a-8f0e-4b7a-9c55-2d1e0f3a4b6c")]
        [InlineData(null)]
        public async Task CreateStarCloudPrintAsync_SendsCommandAndHeaders(string correlationId)
        {
            Guid outletId = Guid.NewGuid();
            Guid printerId = Guid.NewGuid();

            CreateStarCloudPrintCommandResponse response = await _client.CreateStarCloudPrintAsync(
                outletId, printerId, [new(), new()], new CorrelationIdProvider(correlationId == null ? null : Guid.Parse(correlationId)), CancellationToken.None);

            Assert.NotNull(response);
            Assert.Equal(outletId, _service.Command.OutletId);
            Assert.Equal(printerId, _service.Command.PrinterId);
            Assert.Equal(2, _service.Command.Prints.Count);
            // Expected header is "Basic " plus the Base64 of the ASCII bytes of "alice:secret".
            Assert.Equal($"Basic {Convert.ToBase64String(Encoding.ASCII.GetBytes("alice:secret"))}", _service.Headers.GetValue("authorization"));
            Assert.Equal(correlationId, _service.Headers.GetValue("x-correlation-id"));
        }

        [Fact]
        public async Task CreateStarCloudPrintAsync_TurnsServiceErrorsIntoExceptions()
        {
            // One model fills every field, so each status mapping below can take the parts it
            // reads.
            ExceptionModel model = new() { ErrorCode = Guid.NewGuid(), Message = "failed", ObjectId = Guid.NewGuid(), ObjectType = typeof(PrintModel), Timeout = TimeSpan.FromSeconds(5) };

            // ThrowsAsync demands the exact type, so this also proves Cancelled yields a plain
            // RequestException, with 499 cast because HttpStatusCode has no such member.
            Assert.Equal((HttpStatusCode)499, (await FailAsync<RequestException>(StatusCode.Cancelled, model)).StatusCode);
            Assert.Equal(model.ErrorCode, (await FailAsync<BadRequestException>(StatusCode.InvalidArgument, model)).ErrorCode);
            Assert.Equal(model.Message, (await FailAsync<UnauthorizedException>(StatusCode.Unauthenticated, model)).Message);
            Assert.Equal(model.ErrorCode, (await FailAsync<NotFoundException>(StatusCode.NotFound, model)).ErrorCode);

            // Unavailable maps to LockedException, whose id, type and timeout must come from the
            // JSON model.
            LockedException locked = await FailAsync<LockedException>(StatusCode.Unavailable, model);
            Assert.Equal((model.ObjectId, model.ObjectType, model.Timeout), (locked.ObjectId, locked.ObjectType, locked.Timeout));

            Assert.Equal(HttpStatusCode.FailedDependency, (await FailAsync<RequestException>(StatusCode.Internal, model)).StatusCode);
            // Without any metadata, Internal still yields a plain RequestException with
            // FailedDependency.
            Assert.Equal(HttpStatusCode.FailedDependency, (await FailAsync<RequestException>(StatusCode.Internal, null)).StatusCode);
        }

        /// <summary>
        /// Arms the recorder to throw the given gRPC error on the next call, then calls the client
        /// and returns the thrown exception, which must be exactly of type T.
        /// </summary>
        private Task<T> FailAsync<T>(StatusCode statusCode, ExceptionModel model)
            where T : Exception
        {
            _service.Exception = new RpcException(
                new Status(statusCode, "failed"),
                model == null ? [] : new Metadata { { "applicationexception", JsonConvert.SerializeObject(model) } });

            // The empty print list passes here because the recorder does not validate prints.
            return Assert.ThrowsAsync<T>(() => _client.CreateStarCloudPrintAsync(Guid.NewGuid(), Guid.NewGuid(), [], new CorrelationIdProvider(null), CancellationToken.None));
        }

        #endregion ** members
    }

    /// <summary>
    /// Returns the id given at construction unchanged, so tests choose it, including null.
    /// </summary>
    public class CorrelationIdProvider(Guid? correlationId)
        : IXCorrelationIdProvider
    {
        public Guid? CorrelationId => correlationId;
    }

    /// <summary>
    /// Test service that keeps the last command and request headers and throws Exception when it is
    /// set; one instance serves all calls of a test.
    /// </summary>
    public class RecordingStarCloudPrintService
        : IStarCloudPrintService
    {
        public CreateStarCloudPrintCommand Command { get; private set; }
        public Metadata Headers { get; private set; }
        public RpcException Exception { get; set; }

        public Task<CreateStarCloudPrintCommandResponse> CreateStarCloudPrintAsync(CreateStarCloudPrintCommand command, CallContext context = default)
        {
            Command = command;
            Headers = context.RequestHeaders;

            // Exception stays set after a throw, so every later call in the same test fails the
            // same way until it is replaced.
            return Exception == null ? Task.FromResult(new CreateStarCloudPrintCommandResponse()) : throw Exception;
        }
    }
}
