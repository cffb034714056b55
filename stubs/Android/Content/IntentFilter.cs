// Stand-in for Mono.Android's Android.Content.IntentFilter: matches on the intent's action.
namespace Android.Content
{
    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> _actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action)
        {
            if (!_actions.Contains(action))
                _actions.Add(action);
        }

        public bool HasAction(string action) => _actions.Contains(action);

        public int CountActions() => _actions.Count;

        public bool MatchAction(string action) => action != null && _actions.Contains(action);
    }
}
