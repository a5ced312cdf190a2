// Stand-in for the StarCloud communication service: it checks the credentials and the prints, and writes each print it accepts to standard output instead of driving a printer.
using System.Text;
using System.Text.Json;
using Grpc.Core;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Server;
using Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints;
using Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints.V0.Commands.Create;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureEndpointDefaults(listen => listen.Protocols = HttpProtocols.Http2));
builder.Services.AddCodeFirstGrpc();

WebApplication app = builder.Build();
app.MapGrpcService<StarCloudPrintService>();
app.Run();

public class StarCloudPrintService(IConfiguration configuration)
    : IStarCloudPrintService
{
    private static readonly Guid NoPrintsErrorCode = new("3b0c6f0e-5d8a-4c1e-9a47-0f6b2d9e8c21");

    public Task<CreateStarCloudPrintCommandResponse> CreateStarCloudPrintAsync(CreateStarCloudPrintCommand command, CallContext context = default)
    {
        string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{configuration["UserName"]}:{configuration["Password"]}"));

        if (context.RequestHeaders.GetValue("authorization") != $"Basic {credentials}")
        {
            throw Failure(StatusCode.Unauthenticated, new { Message = "Wrong user name or password" });
        }

        if (command.Prints is null or { Count: 0 })
        {
            throw Failure(StatusCode.InvalidArgument, new { ErrorCode = NoPrintsErrorCode, Message = "The command has no prints" });
        }

        Console.WriteLine($"Outlet {command.OutletId}, printer {command.PrinterId}: {command.Prints.Count} prints, correlation id {context.RequestHeaders.GetValue("x-correlation-id")}");

        return Task.FromResult(new CreateStarCloudPrintCommandResponse());
    }

    private static RpcException Failure(StatusCode statusCode, object exceptionModel)
        => new(new Status(statusCode, statusCode.ToString()), new Metadata { { "applicationexception", JsonSerializer.Serialize(exceptionModel) } });
}
