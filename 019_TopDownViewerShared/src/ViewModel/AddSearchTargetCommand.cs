/*
 * Saves one SearchTarget through an organization repository on Execute and removes it again on
 * UnDo. Each call opens its own repository from the factory, commits and disposes it. HasExecuted
 * records which of the two ran last.
 */
using TopDown.Core;
using TopDown.Interfaces;

namespace TopDown.Viewer.Shared.ViewModel
{
    public class AddSearchTargetCommand : IProteinCommand
    {
        public AddSearchTargetCommand(IRepositoryFactory factory, SearchTarget searchTarget)
        {
            Factory = factory;
            SearchTarget = searchTarget;
        }

        public IRepositoryFactory Factory { get; private set; }
        public SearchTarget SearchTarget { get; private set; }

        public string Name
        {
            get { return "Add Search Target."; }
        }

        public string Description
        {
            get { return "something."; }
        }

        public bool HasExecuted { get; private set; }

        public void Execute()
        {
            using (var rep = Factory.GetOrganizationRepository(true))
            {
                rep.SaveSearchTarget(SearchTarget);
                rep.Commit();
            }
            // Set only after Commit returns, so if saving or committing throws, the flag keeps its
            // old value.
            HasExecuted = true;
        }

        public void UnDo()
        {
            using (var rep = Factory.GetOrganizationRepository(true))
            {
                rep.RemoveSearchTarget(SearchTarget);
                rep.Commit();
            }
            HasExecuted = false;
        }
    }
}
