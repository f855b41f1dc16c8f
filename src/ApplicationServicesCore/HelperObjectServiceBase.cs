#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.Collection;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Payroll;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ValidationFramework;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Core
{
   /// <summary>
   /// The base class from which all services that relate to categories of user-defined object
   /// types must inherit.
   /// <remarks>
   /// The type of helper object that the service returns must be defined in the implementing
   /// class. It is not, however, tightly constrained. The helper object can be derived from
   /// another concrete helper object type, or it can simply implement the IHelperObject
   /// interface.
   /// </remarks>
   /// </summary>
   /// <typeparam name="TH">The helper object type.</typeparam>
   /// 
   public abstract class HelperObjectServiceBase<TH> : ApplicationServiceBase, IValidator where TH : IHelperObjectBase, new()
   {
     

      /// <summary>
      /// Creates the specified service.
      /// </summary>
      /// <param name="company">The company.</param>
      /// <exception cref="HuxleyApplicationException">HuxleyApplicationException.</exception>
      protected HelperObjectServiceBase(ICompanyFile company)
         : base(company)
      {}
      #region IValidator Implementation

      /// <summary>
      /// Validate from the LLBLGen entity in case of detail entity validation
      /// note its mainly useful for service type validation
      /// </summary>
      /// <param name="entity">The entity.</param>
      /// <exception cref="HuxleyApplicationException">HuxleyApplicationException.</exception>
      public IEnumerable<IValidationResult> Validate(object entity)
      {
        
         // Perform a "null" validation check on the object.
         if (entity == null)
         {
            // A null entity is rejected here rather than passed on to the validation service.
            throw new HuxleyApplicationException(ExceptionCodes.MissingMandatoryParams);
         }

         // Call the validation on the helper object.
         Type entityType = entity.GetType();
         // Instances of TH, including subclasses, are checked against this service's business
         // rules. Any other object goes to the shared validation service as it is, and its results
         // are not unmapped.
         if (typeof(TH).IsAssignableFrom(entityType))
            return Validate((IHelperObjectBase)entity);

         // Call the validation on the EDO object.
         return GetValidationService().Validate(entity);
      }

      /// <summary>
      /// Validates from the validation service this only accepts the Brivodex Helper Entity.
      /// </summary>
      /// <param name="helper">The helper.</param>
      /// <returns></returns>
      private IEnumerable<IValidationResult> Validate(IHelperObjectBase helper)
      {
         // Perform the validation work on this class and the helper object.
         List<IValidationResult> result = OnValidate(helper).Concat(ValidateHelperObject(helper, string.Empty)).ToList();

         // Now unmap each result before returning.
         UnMapValidationResult(result, helper, null);

         // OnValidate results come first, then business rule results. Each result's BusinessObject
         // is set to the helper, and property names stay as the rules reported them.
         return result;
      }

      private IEnumerable<IBusinessRule> GetRulesByProperty(string property)
      {
         // AddBusinessRules builds the rule list again on every call. The property match uses
         // string ==, so it is ordinal and case-sensitive.
         return AddBusinessRules().Where(r => r.PropertyName == property);
      }

      /// <summary>
      /// This is used internally to call the business rule to validate a proeprty.
      /// </summary>
      /// <param name="businessObject"></param>
      /// <param name="propertyName"></param>
      /// <param name="dataSession"></param>
      /// <returns></returns>
      private IEnumerable<IValidationResult> ValidateBusinessRule(object businessObject, string propertyName, IDataSession dataSession)
      {
         if (businessObject == null)
            throw new HuxleyApplicationException(ExceptionCodes.MissingMandatoryParams);

         // First fetch a collection of business rules.
         // The business rules found will be based on the helper object passed into the controller.
         IEnumerable<IBusinessRule> rules = string.IsNullOrEmpty(propertyName) ? AddBusinessRules() : GetRulesByProperty(propertyName);

         // Next, fetch the results of the business rule's validation. Note that evaluation is delayed.
         IEnumerable<IValidationResult> results = rules.SelectMany(rule => rule.ValidateRule(businessObject, CompanyFile, dataSession)).Where(r => r.Code != ValidationCodes.None);

         // Evaluation is deferred, so rules run only when the sequence is enumerated. Results with
         // code None are dropped.
         return results;
      }

      private IEnumerable<IValidationResult> ValidateHelperObject(IHelperObjectBase helper, string propertyName)
      {
         // CompanyFile must implement IIntCompanyFile, otherwise this cast throws
         // InvalidCastException.
         using (IDataSession dataSession = ((IIntCompanyFile)CompanyFile).GetNewDataSession())
         {
            // ToList forces every rule to run before the data session is disposed. Returning the
            // lazy sequence would run the rules after the session had closed.
            return ValidateBusinessRule(helper, propertyName, dataSession).ToList();
         }
      }

      /// <summary>
      /// Validates the specified entity.
      /// </summary>
      /// <param name="entity">The entity.</param>
      /// <param name="propertyName">Name of the property.</param>
      /// <exception cref="HuxleyApplicationException">HuxleyApplicationException.</exception>
      public IEnumerable<IValidationResult> Validate(object entity, string propertyName)
      {
         // Perform a "null" validation check on the object.
         if (entity == null)
         {
            throw new HuxleyApplicationException(ExceptionCodes.MissingMandatoryParams);
         }

         // Call the validation on the helper object.
         if (entity is TH)
         {
            // With a property name, rule results come before OnValidate results, which is the
            // reverse of whole-object validation. A null or empty name runs every rule.
            List<IValidationResult> result = ValidateHelperObject((IHelperObjectBase)entity, propertyName).Concat(OnValidate((IHelperObjectBase)entity, propertyName)).ToList();
            // Now unmap each result before returning.
            UnMapValidationResult(result, entity, propertyName);
            // Results are remapped to the caller's object and property. A rule that reports an
            // internal property name therefore shows up under the requested helper property.
            return result;
         }

         // Call the validation on the EDO object.
         return GetValidationService().Validate(entity, propertyName);
      }

      /// <summary>
      /// Validates the specified entity.
      /// </summary>
      /// <param name="entity">The entity.</param>
      /// <param name="propertyNames">The collection of property names.</param>
      public IEnumerable<IValidationResult> Validate(object entity, IEnumerable<string> propertyNames)
      {
         // An empty name list returns an empty list, not a whole-object validation. A null entity
         // only throws if at least one name is given.
         List<IValidationResult> results = new List<IValidationResult>();

         foreach (string propertyName in propertyNames)
         {
            results.AddRange(Validate(entity, propertyName));
         }

         return results;
      }

      #endregion

      #region Protected and Internal Methods


      /// <summary>
      /// Called when it is time to map the object to a helper during validation.
      /// </summary>
      /// <param name="helper">The helper object.</param>
      /// <param name="helperPropertyName">The helper object property that needs to be validated.</param>
      protected abstract IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper, string helperPropertyName);



      /// <summary>
      /// Called when it is time to perform validation. The service can perform validation checks on itself in this stage. If no errors are found, then the 
      /// service can call the Validate method on the helper object. 
      /// <remarks>
      /// If the service must validate the helper's fields one at a time, the order in which the individual field validation occurs can be controlled.
      /// </remarks>
      /// </summary>
      /// <param name="helper">The helper object.</param>
      protected abstract IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper);

      /// <summary>
      /// So if your service doesn't pass IsDirty or CheckForSetModification, you end up with a comment like this
      ///<![CDATA[
      ///		//-- Vendor Imported Tax Codes
      ///		//
      ///		//   Comments.  Strictly this does not impact the C# code because it does not need to be regenerated.
      ///		//   However, to maintain the auditability of the process, we still include the
      ///		//   comment.
      ///]]>
        /// We are here looking at switching from a direct comment addition, to passing some more structured data that the validation service
        /// can interpret and use to modify the outcome of BusinessRules, or indeed to add to HelperProperties that need to be recalculated.
        /// Initial use cases for this functionality are Contacts and Vendors, to manage interactions with ImportedTaxcodes/SupplierFlag, that 
        /// operate when OTHER helpers pass these properties a value.
      /// </summary>
      /// <returns></returns>
      protected abstract IEnumerable<IBusinessRuleDescriptor> GetInternalValidationRules();
      #endregion

      #region Protected Methods
      /// <summary>
      /// Unmaps the validation results returning the substituted parameter from the service to the helper property.
      /// </summary>
      /// <param name="results">.The results to unmap</param>
      /// <param name="helperObject">The helper object that was passed in.</param>
      /// <param name="helperPropertyName">The helper object property that was passed in.</param>
      protected void UnMapValidationResult(IEnumerable<IValidationResult> results, object helperObject, string helperPropertyName)
      {
         // Now unmap each result before returning.
         foreach (var result in results)
         {
            // Always remap the business object.
            if (helperObject != null)
               result.BusinessObject = helperObject;

            // With a null or empty name, each result keeps the PropertyName its rule reported.
            if (!string.IsNullOrEmpty(helperPropertyName))
               result.PropertyName = helperPropertyName;
         }
      }

      /// <summary>
      /// Adds the list of business rules to be associated with the controller.
      /// </summary>
      protected virtual IEnumerable<IBusinessRule> AddBusinessRules()
      {
         // Called on every validation and every rule-descriptor request, so an override should be
         // cheap to build repeatedly.
         return new List<IBusinessRule>();
      }

      /// <summary>
      /// Performs a reverse lookup of the helpedproperty from the mapped EDO property.
      /// </summary>
      /// <param name="map"></param>
      /// <param name="helperProperty"></param>
      protected string GetInternalObjectProperty(string[][] map, string helperProperty)
      {
         // Each map row is [helper property, internal property]. Example: {{"Name","LastName"}}
         // with "Name" gives "LastName". Single throws when there is no match or more than one.
         return map.Where(pair => pair[0] == helperProperty).Select(pair => pair[1]).Single();
      }

      /// <summary>
      /// Sometimes the helper property and the business object may use different property names. In these cases it is necessary to 
      /// convert back from the business object property name to the helper property name. The normal SMO services use a one-to-one ratio.
      /// </summary>
      /// <param name="map">The map to retrieve the helper property from.</param>
      /// <param name="internalObjectProperty">The name of the internal business object property that we need to map to a helper object property name.</param>
      /// <returns></returns>
      protected string GetHelperObjectProperty(string[][] map, string internalObjectProperty)
      {
         // Reverse lookup. With {{"Name","LastName"}}, "LastName" gives "Name", and an unmapped
         // "Phone" comes back unchanged. Duplicate matches throw.
         string helperProperty = map.Where(pair => pair[1] == internalObjectProperty).Select(pair => pair[0]).SingleOrDefault();

         // Only use the internal object property name if the helper property isn't defined.
         return !string.IsNullOrEmpty(helperProperty) ? helperProperty : internalObjectProperty;
      }

      private IEnumerable<IBusinessRuleDescriptor> AddBusinessRulesDescriptions(Type t)
      {
         List<IBusinessRuleDescriptor> descriptors = new List<IBusinessRuleDescriptor>();
         foreach (var rule in AddBusinessRules())
         {
            // The caller's type t is used instead of this instance's GetType(), so the descriptors
            // carry the unproxied type's metadata.
            BusinessRuleDescriptor brd = new BusinessRuleDescriptor(t, rule);
            descriptors.Add(brd);
         }
         return descriptors;
      }

      /// <summary>
      /// Gets the validation rule descriptions (and metadata) for services inheritng from us
      /// </summary>
      /// <param name="t">It is important that the original type be passed in, as the proxied types will otherwise be returned, preventing
      /// extraction of type metadata</param>
      /// <returns></returns>
      public IEnumerable<IBusinessRuleDescriptor> GetValidationRules(Type t)
      {
         List<IBusinessRuleDescriptor> rules = new List<IBusinessRuleDescriptor>();
         rules.AddRange(AddBusinessRulesDescriptions(t));
         // Descriptors from AddBusinessRules come before the internal ones.
         rules.AddRange(GetInternalValidationRules());
         return rules;
      }

      /// <summary>
      /// Gets the validation service.
      /// </summary>
      /// <returns></returns>
      protected IValidationService GetValidationService()
      {
         // Each call asks the application for a validation service; nothing is cached here.
         return CompanyFile.Application.CreateService<IValidationService>(CompanyFile);
      }

      /// <summary>
      /// Fires the event to the client for warning confirmations.(Also if the event is subscribed, else it returns true by default).
      /// </summary>
      /// <param name="warningCallback"></param>
      /// <param name="validationResults"></param>
      /// <returns></returns>
      protected static bool ProcessWarnings(WarningsConfirmationDelegate warningCallback, IEnumerable<IValidationResult> validationResults)
      {
         // With no subscriber, changes always proceed.
         if (warningCallback == null)
            return true;

         IEnumerable<IValidationResult> warnings = validationResults.Where(v => v.Severity == Severity.Warning);

         // The callback fires only when at least one result has Warning severity. Other severities
         // never reach it.
         if (warnings.Any())
         {
            // Note: the ProcessWarning method is only called if the data field that has been modified actually has a warning
            // associated with it. The warning is then raised by way of a callback event, and the observer has
            // the opportunity to decide whether the modification should be applied (or not).

            WarningsConfirmationEventArgs e = new WarningsConfirmationEventArgs(warnings);
            warningCallback(e);
            
            // The outcome follows e.Proceed as the handler left it.
            if (!e.Proceed)
            {
               return false;
            }
         }
         return true;
      }
      #endregion
   }
}
