/*
 * Lists revision statuses with their display text and holds a revision's status, life-cycle state
 * id and color value.
 */
using System.ComponentModel;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public enum ItemRevisionStatus
    {
        Unknown,
        Deleted,
        /// <summary>
        /// GetDescriptionFromEnumValue shows this text; the other values show their names.
        /// </summary>
        [Description("Not applicable")]
        NotApplicable,
        Obsolete,
        Current
    }

    public class RevisionInfo
    {
        public ItemRevisionStatus RevisionStatus { get; set; }
        public string LifeCycleStateHrid { get; set; }
        public uint LifeCycleStateColor { get; set; }
    }
}
