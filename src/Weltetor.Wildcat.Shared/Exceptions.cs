/*
 * Exceptions that pair a message with an HTTP status code and optional extra data; each subclass
 * fixes its status (400, 401, 404, 423) and adds what callers need, either an error code Guid or
 * the locked object's id, type and timeout. The tests expect the print client to raise these for
 * gRPC failures.
 */
using System.Net;

namespace Weltetor.Wildcat.Shared.Exceptions
{
    public class RequestException
        : Exception
    {
        /// <summary>
        /// additionalData defaults to null, which is what the Unauthorized, NotFound and Locked
        /// subclasses leave it as.
        /// </summary>
        public RequestException(HttpStatusCode statusCode, string message, object additionalData = null)
            : base(message)
        {
            StatusCode = statusCode;
            AdditionalData = additionalData;
        }

        #region ** members

        public HttpStatusCode StatusCode { get; }
        public object AdditionalData { get; }

        #endregion ** members
    }

    public class BadRequestException
        : RequestException
    {
        public BadRequestException(Guid errorCode, string message, object additionalData)
            : base(HttpStatusCode.BadRequest, message, additionalData)
        {
            ErrorCode = errorCode;
        }

        public Guid ErrorCode { get; }
    }

    public class UnauthorizedException
        : RequestException
    {
        public UnauthorizedException(string message)
            : base(HttpStatusCode.Unauthorized, message)
        {
        }
    }

    public class NotFoundException
        : RequestException
    {
        public NotFoundException(Guid errorCode, string message)
            : base(HttpStatusCode.NotFound, message)
        {
            ErrorCode = errorCode;
        }

        public Guid ErrorCode { get; }
    }

    public class LockedException
        : RequestException
    {
        public LockedException(Guid objectId, Type objectType, TimeSpan timeout)
            : base(HttpStatusCode.Locked, $"{objectType?.Name} {objectId} is locked for {timeout}")
        {
            ObjectId = objectId;
            ObjectType = objectType;
            Timeout = timeout;
        }

        #region ** members

        public Guid ObjectId { get; }
        public Type ObjectType { get; }
        public TimeSpan Timeout { get; }

        #endregion ** members
    }
}
