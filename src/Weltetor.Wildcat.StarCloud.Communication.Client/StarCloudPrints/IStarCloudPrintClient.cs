/*
 * Defines the contract for asking the remote print service to create prints for one printer at one
 * outlet.
 */
using Weltetor.Wildcat.Shared.Services;
using Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints.V0;
using Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints.V0.Commands.Create;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Weltetor.Wildcat.StarCloud.Communication.Client.StarCloudPrints
{
    public interface IStarCloudPrintClient
    {
        /// <summary>
        /// The correlation provider supplies an optional id that the implementation sends as the
        /// X-Correlation-Id header.
        /// </summary>
        Task<CreateStarCloudPrintCommandResponse> CreateStarCloudPrintAsync(

            #region ** parameters

            Guid outletId,

            Guid printerId,

            List<PrintModel> prints,

            IXCorrelationIdProvider correlationIdProvider,

            CancellationToken cancellationToken

            #endregion ** parameters
            );
    }
}
