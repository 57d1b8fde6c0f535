/*
 * Base for objects that are edited in a property grid and bound to a tree node. It implements
 * ICustomTypeDescriptor, so the grid asks it for properties. A property marked with
 * DynamicPropertyFilterAttribute is hidden unless another property's current value is listed in
 * that attribute. SetNextId gives an object the next free number: a subclass supplies the
 * property, the depth and the limit, and the method scans same-typed objects at this node's depth.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Drawing.Design;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace Muxer.ObjectEditorAttributes
{
    public class FilterablePropertyBase : ICustomTypeDescriptor
    {
        string m_Caption;
        public virtual string Caption
        {
            get
            {
                return m_Caption;
            }
            set
            {
                // Only this setter copies text to the node, so treeNode must be assigned before
                // Caption for the node's text to follow.
                m_Caption = value;
                if (treeNode != null) treeNode.Text = value;
            }
        }

        TreeNode m_treeNode;

        [XmlIgnore()]
        [Browsable(false)]
        public TreeNode treeNode
        {
            get
            {
                return m_treeNode;
            }
            set
            {
                m_treeNode = value;
            }
        }

        /// <summary>
        /// Raises id past a number that follows template in caption, e.g. template "Item ", caption
        /// "Item 7", id 3 gives id 8; any other caption leaves id unchanged.
        /// </summary>
        protected void TestNextId(
            string caption,
            string template, ref int id)
        {
            if (!caption.Trim().StartsWith(template)) return;
            caption = (caption.Trim()).Substring(template.Length);
            int capId;
            if (Int32.TryParse(caption, out capId) && capId >= id) id = capId +1;

        }

        /// <summary>
        /// Same for captions of the form template, number, ")", e.g. template "Copy (" with "Copy
        /// (4)" gives id 5 when id is at most 4.
        /// </summary>
        protected void TestNextPasteId(
            string caption,
            string template, ref int id)
        {
            if (!caption.Trim().StartsWith(template) || !caption.Trim().EndsWith(")")) return;
            caption = caption.Trim().Substring(template.Length);
            caption = caption.Substring(0, caption.Length - 1);
            int capId;
            if (Int32.TryParse(caption, out capId) && capId >= id) id = capId +1;
        }
        public virtual int Add(int index)
        {
            return -1;
        }

        public virtual int Insert(TreeNode node, int index)
        {
            return -1;
        }

        /// <summary>
        /// Subclasses return true and fill in Level (levels to climb above the parent), the
        /// numbered property, its maximum, and the properties that share the number; the base
        /// returns false, which makes SetNextId do nothing.
        /// </summary>
        protected virtual bool ParametersForNextId(out byte Level, out string PropertyName, out long MaxValue, out string[] SetTooPropertyNames)
        {
            Level = 0;
            PropertyName = "";
            MaxValue = 0;
            SetTooPropertyNames = null;
            return false;
        }

        /// <summary>
        /// Descends level generations from node and collects the Tags of same-typed children there,
        /// excluding skipObject.
        /// </summary>
        private void RecursiveObjectsCollections(TreeNode node, int level, Type type, object skipObject, List<object> objects)
        {
            if (level == 0)
            {
                foreach (TreeNode n2 in node.Nodes)
                    if (n2.Tag.GetType() == type && n2.Tag != skipObject) objects.Add(n2.Tag);
            }
            else
            {
                foreach (TreeNode n in node.Nodes)
                {
                    RecursiveObjectsCollections(n, level - 1, type, skipObject, objects);
                }
            }
        }

        public void SetNextId(bool SetToo)
        {
            if (treeNode == null || treeNode.Tag == null) return;

            Type type = treeNode.Tag.GetType();
            TreeNode tn = treeNode;
            byte level;
            string propName;
            long maxValue;
            string[] setTooPropertyNames;
            if (!ParametersForNextId(out level, out propName, out maxValue, out setTooPropertyNames)) return;
            // Climbs level + 1 parents, so the objects gathered sit at this node's own depth;
            // level 0 stops at the parent and collects siblings. A tree that is too shallow ends
            // the method silently.
            for (int i = -1; i < level; i++)
            {
                tn = tn.Parent;
                if (tn == null) return;
            }
            List<object> objects = new List<object>();
            RecursiveObjectsCollections(tn, level, type, this, objects);

            // Starting at -1 makes the first number 0; with 2 and 5 present, the new number is 6,
            // or the property is left unchanged if that exceeds MaxValue.
            long maxNodeId = -1;
            foreach (object item in objects)
            {
                long nodeId = Convert.ToInt64(item.GetType().GetProperty(propName).GetValue(item, null));
                if (nodeId > maxNodeId) maxNodeId = nodeId;
            }
            maxNodeId++;
            if (maxNodeId > maxValue) return;

            // Properties are found by name through reflection, and the long value is converted to
            // each property's own type.
            GetType().GetProperty(propName).SetValue(this,Convert.ChangeType(maxNodeId,GetType().GetProperty(propName).PropertyType), null);
            if (SetToo && setTooPropertyNames!= null) 
            foreach (string setAlsoName in setTooPropertyNames)
                GetType().GetProperty(setAlsoName).SetValue(this, Convert.ChangeType(maxNodeId, GetType().GetProperty(setAlsoName).PropertyType), null);
        }

        protected PropertyDescriptorCollection GetFilteredProperties(Attribute[] attributes)
        {
            // Get the collection of properties
            PropertyDescriptorCollection baseProps =
                TypeDescriptor.GetProperties(this, attributes, true);
            PropertyDescriptorCollection finalProps = new PropertyDescriptorCollection(new PropertyDescriptor[] { });
            foreach (PropertyDescriptor pd in baseProps)
            {
                // A property without a filter attribute is always shown; with one, it is shown if
                // any such attribute finds its controlling property's current value, as text, in
                // ShowOn.
                bool show = false;
                bool isDynamic = false;
                foreach (Attribute a in pd.Attributes)
                    if (a is DynamicPropertyFilterAttribute)
                    {
                        isDynamic = true;
                        DynamicPropertyFilterAttribute fa = (DynamicPropertyFilterAttribute)a;
                        PropertyDescriptor tempPD = baseProps[fa.PropertyName];
                        if (fa.ShowOn.IndexOf(tempPD.GetValue(this).ToString()) > -1) show = true;
                    }
                if (!isDynamic || show) finalProps.Add(pd);
            }
            return finalProps;
        }

        // Called to get the type converter.
        public TypeConverter GetConverter()
        {
            // Passing true makes TypeDescriptor skip this object's own descriptor, which keeps
            // these methods from calling back into themselves.
            return TypeDescriptor.GetConverter(this, true);
        }

        // Called to get the events.
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        // This overload is called when attributes are not specified.
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        // Called to get the component name.
        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        // Called to get the property owner.
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // The grid reads and writes values on this object itself.
            return this;
        }

        // Called to get the attributes.
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        // Called to get the properties.
        // This overload is called when attributes are specified.
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetFilteredProperties(attributes);
        }

        // This overload is called when attributes are not specified.
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return GetFilteredProperties(new Attribute[] { });
        }

        // Called to get the editor.
        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        // Called to get the default property.
        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        // Called to get the default event.
        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        // Called to get the class name.
        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }
        public override string ToString()
        {
            return "";
        }
    }
}
