// Stand-in for the presentation layer's export services (VALNEVIK.Huxley.Presentation.API.Export): each lists the stored entities of
// its kind in its export view (Presentation.API.PresentationEntities.Export). A view property takes the entity's property of the same
// name and type; where the view shows a field otherwise (a job's parent by its number, its customer by name) the service of that kind
// fills it: that is the presentation layer's export logic, rebuilt here only as far as the export jobs show it.
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;

namespace VALNEVIK.Huxley.Presentation.API.Export
{
    public interface IPresentationExportService<T> : IService where T : class
    {
        IEnumerable<T> GetAllItems();
        IEnumerable<T> GetItems(object[] criterias);
    }

    public interface IJobPresentationExportService : IPresentationExportService<IJobDetail> { }
    public interface ICustomListPresentationExportService : IPresentationExportService<ICustomListDetails> { }

    public abstract class PresentationExportService<TView, TEntity> : IPresentationExportService<TView>
        where TView : class
        where TEntity : class, IEntity
    {
        protected PresentationExportService(ICompanyFile companyFile)
        {
            CompanyFile = companyFile;
        }

        public ICompanyFile CompanyFile { get; private set; }

        public IApplication Application
        {
            get { return CompanyFile.Application; }
        }

        public IEnumerable<TView> GetAllItems()
        {
            return Stored<TEntity>().Select(ToView).ToList();
        }

        public IEnumerable<TView> GetItems(object[] criterias)
        {
            return GetAllItems();
        }

        protected IEnumerable<T> Stored<T>() where T : class, IEntity
        {
            return ((CompanyFile)CompanyFile).Entities(typeof(T)).Cast<T>();
        }

        protected T Stored<T>(int? id) where T : class, IEntity
        {
            return id == null ? null : Stored<T>().FirstOrDefault(e => e.Id == id);
        }

        protected abstract void Fill(TEntity entity, TView view);

        private TView ToView(TEntity entity)
        {
            var view = GenericEntity.Create<TView>();
            var sources = entity.GetType().GetInterfaces().SelectMany(t => t.GetProperties()).ToList();
            foreach (var property in typeof(TView).GetProperties().Where(p => p.CanWrite))
            {
                var source = sources.FirstOrDefault(p => p.Name == property.Name && property.PropertyType.IsAssignableFrom(p.PropertyType));
                if (source != null)
                {
                    property.SetValue(view, source.GetValue(entity));
                }
            }
            Fill(entity, view);
            return view;
        }
    }

    [RegisterProfiledType(typeof(IJobPresentationExportService))]
    public class JobPresentationExportService : PresentationExportService<IJobDetail, IJob>, IJobPresentationExportService
    {
        public JobPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(IJob entity, IJobDetail view)
        {
            var parent = Stored<IJob>(entity.ParentJobId);
            var customer = Stored<ICard>(entity.CustomerCardId);
            view.IsHeader = entity.IsHeader ? "H" : "D";
            view.ParentJobId = parent == null ? string.Empty : parent.Identifier;
            view.IsInActive = !entity.IsVisible;
            view.PercentCompleted = (double)entity.PercentCompleted;
            view.CustomerCardId = customer == null ? string.Empty : customer.IsIndividual ? customer.Name + ", " + customer.Name2 : customer.CompanyName;
        }
    }

    [RegisterProfiledType(typeof(ICustomListPresentationExportService))]
    public class CustomListPresentationExportService : PresentationExportService<ICustomListDetails, ICustomListValue>, ICustomListPresentationExportService
    {
        public CustomListPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(ICustomListValue entity, ICustomListDetails view)
        {
            var list = Stored<ICustomList>(entity.CustomListId);
            view.Type = list.Type.ToString();
            view.ListIndex = list.Index + 1;
        }
    }
}
