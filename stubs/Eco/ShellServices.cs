// Stand-in for the modelling framework: the business delete service and drag-and-drop object references, written from their callers in the WPF shell (005).
using System;
using System.Collections.Generic;
using Eco.Handles;
using Eco.ObjectRepresentation;

namespace Eco.Services
{
    public interface IBusinessDeleteService
    {
        event EventHandler<BusinessDeleteServiceEventArgs> OnInformTheUser;
    }

    /// <summary>Holds the handlers that are told about business delete rules; no delete rules are modelled here.</summary>
    internal class BusinessDeleteService : IBusinessDeleteService
    {
        public event EventHandler<BusinessDeleteServiceEventArgs> OnInformTheUser;
    }

    public class BusinessDeleteServiceEventArgs : EventArgs
    {
        public string Message;
        public bool AskUserIfGoOn;
        public bool UserSaysGoOn;
    }

    /// <summary>An object by its external id.</summary>
    public class ExternalIdRef
    {
        public ExternalIdRef(string externalId) { ExternalId = externalId; }

        public string ExternalId { get; private set; }

        public IEcoObject AsObject(EcoSpace es)
        {
            return es.GetExternalIdService().ObjectForId(ExternalId);
        }
    }

    /// <summary>The objects that a drag carries, by external id.</summary>
    public class ExternalIdRefList : List<ExternalIdRef>
    {
        public ExternalIdRefList(IEcoObject obj)
        {
            ModelObject o = obj.AsIObject() as ModelObject;
            if (o != null)
                Add(new ExternalIdRef(o.Space.GetExternalIdService().IdForObject(o)));
        }
    }
}
