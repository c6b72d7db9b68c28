/*
 * Members that admin and other EcoSpaces share, so callers can save, refresh, activate and swap
 * mappers.
 */
using Eco.Services;
using Eco.Persistence;

namespace AppCompleteGeneric
{
    public interface IAppCompleteCommonEcoSpace
    {
        void UpdateDatabase();
        void Refresh();
        bool Active { get; set; }
        T GetEcoService<T>() where T : class;
        void SetPMapperForValidation(PersistenceMapper pmapper);
    }
}
