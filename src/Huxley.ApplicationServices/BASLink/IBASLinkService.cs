/*
 * Declares a local-only service for BAS link export. Callers get candidate form ids for their
 * options and may ask whether a form is annual. They then write the file for one form id into a
 * stream they supply.
 */
using System.IO;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.BASLink
{
    public delegate void BASLinkExportProgress(object sender, BASLinkExportProgressEventArgs eventArgs);

    [LocalOnlyServiceInterface]
    public interface IBASLinkService : IService
    {
        int[] GetFormSelectionChoices(IBASLinkOptions options);

        bool IsFormAnnual(int formId);

        /// <summary>
        /// progress defaults to null, so callers may omit it; warnings go through the required
        /// callback.
        /// </summary>
        void CreateBASLinkFile(IBASLinkOptions options, int formId, WarningsConfirmationDelegate warningCallback, Stream file, SendToAccountantProgress progress = null);

        /// <summary>
        /// An event separate from the optional per-call progress delegate.
        /// </summary>
        event BASLinkExportProgress BASLinkExportProgress;
    }
}
