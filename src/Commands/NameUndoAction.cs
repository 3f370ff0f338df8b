/*
 * Undo entry that sets one object's nickname back to its old value or forward to its new one. The
 * object is looked up by instance id on each call rather than held by reference. Write and Read
 * store the id and both names under fixed keys. The parameterless constructor lets Read fill an
 * empty instance.
 */
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;

namespace Bedrock.Commands
{
    public sealed class NameUndoAction : IGH_UndoAction, GH_ISerializable
    {
        private System.Guid _objectId;
        private string _oldName;
        private string _newName;

        public NameUndoAction(IGH_DocumentObject obj, string oldName, string newName)
        {
            _objectId = obj.InstanceGuid;
            _oldName = oldName;
            _newName = newName;
        }

        public NameUndoAction() { }

        /// <summary>
        /// Neither undo nor redo expires the solution or display. Each one instead expires only the
        /// object's layout so the changed nickname redraws.
        /// </summary>
        public bool ExpiresSolution => false;
        public bool ExpiresDisplay => false;
        public GH_UndoState State { get; set; }

        public void Undo(GH_Document doc)
        {
            var obj = doc.FindObject(_objectId, true);
            // If the id no longer resolves in the document, undo does nothing; Redo behaves the
            // same.
            if (obj == null) return;
            obj.NickName = _oldName;
            obj.Attributes.ExpireLayout();
        }

        public void Redo(GH_Document doc)
        {
            var obj = doc.FindObject(_objectId, true);
            if (obj == null) return;
            obj.NickName = _newName;
            obj.Attributes.ExpireLayout();
        }

        public bool Write(GH_IWriter writer)
        {
            writer.SetGuid("ObjectId", _objectId);
            writer.SetString("OldName", _oldName);
            writer.SetString("NewName", _newName);
            return true;
        }

        public bool Read(GH_IReader reader)
        {
            _objectId = reader.GetGuid("ObjectId");
            _oldName = reader.GetString("OldName");
            _newName = reader.GetString("NewName");
            return true;
        }
    }
}
