/*
 * Names five ways a card is chosen: none, new, or by name, card id or record id.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	internal enum GetCard { Null, NewCard, ByName, ByCardId, ByRecordId }
}
