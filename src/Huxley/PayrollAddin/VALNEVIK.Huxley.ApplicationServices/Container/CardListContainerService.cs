/*
 * Builds the card-list container for a company file. Setup first runs the base setup, then applies
 * user preferences, company settings and the address, salutation and card relationship lookup
 * sets. It then replaces the container's cards with summaries from the card presentation service,
 * taken at the application's client time. The attachment service is created only on first access
 * and kept in a field. GetCount maps each given card uid to zero.
 */
#region Using Statements
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Client;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using ICustomField = VALNEVIK.Huxley.API.Entities.ICustomField;
#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType( typeof( ICardListContainerService ), ProductCode.Unknown, ComplianceRegion.Global )]
    [EndpointContract( typeof( ICardListContainerService ) )]
    public class CardListContainerService : ObjectContainerServiceBase< CardListContainer, ICardListContainer >, ICardListContainerService
    {
        #region Member variables

        private IAttachmentService _attachmentService;

        #endregion

        #region Construction

        public CardListContainerService( ICompanyFile cf )
            : base( cf )
        {
        }

        private IAttachmentService AttachmentService
        {
            get
            {
                // The ?? assigns the field on the first read, so every later read returns that
                // same instance.
                return _attachmentService ?? ( _attachmentService = this.CreateService<IAttachmentService>() );
            }
        }


        #endregion

        #region Overridden Methods

        /// <summary>
        /// Setups the composite object.
        /// </summary>
        /// <param name="composite">The composite.</param>
        protected override void SetupCompositeObject( CompositeObjectBase< CardListContainer > composite )
        {
            base.SetupCompositeObject( composite );
            SetUserPreferences( composite );
            SetCompanySettings( composite );

            SetLookupValues( composite, SetType.Address );
            SetLookupValues( composite, SetType.Salutation );
            SetLookupValues( composite, SetType.CardRelationship );

            // The presentation service is fetched before the null check, so it is created even
            // when there is no container to fill.
            var presentationService = GetCardPresentationService();

            var container = composite.ObjectContainer;

            if( container == null )
                return;

            // ResetCardList clears before adding, so running setup again replaces the cards rather
            // than appending to them.
            container.ResetCardList( presentationService.GetCardSummary( CompanyFile.Application.ClientTime.Value ) );
        }

        #endregion

        #region Load / Save / Delete objects

        private IPresentationCardFileService GetCardPresentationService()
        {            
            // The service is created through the application with the company file passed in, not
            // through this service's own CreateService.
            return CompanyFile.Application.CreateService<IPresentationCardFileService>( CompanyFile );
        }

        public Dictionary< string, int > GetCount( List< string > cardUids )
        {
            // Each uid maps to 0, so ["a","b"] gives {a:0, b:0}. ToDictionary throws on a
            // duplicate uid such as ["a","a"], and on a null uid.
            return cardUids.ToDictionary( card => card, card => 0 );
        }
        #endregion
    }
}
