using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
	/// <summary>
	/// This class creates and maintains a hashtable of graph control objects that is exposed to
	/// those clients wchich need a collection of all the graph controls.  The creation is done
	/// automatically through the use of reflection.  All objects which are derived from a
	/// UserControl object will be recorded in the hashtable.  This eliminates the need for
	/// those clients to "hand code" the collection.
	/// 
	/// Other methods allow the client to find which of the controls is selected and also to
	/// get an array or the controls.
	/// </summary>
	public class PlotControlTable
	{
	    public Hashtable PlotControls
	    {
	        get { return m_plotControls; }
	    }
	   /// <summary>
		/// This is the table with the collection that will hold the Names of the controls
		/// and references to the controls.  The reference will be recorded as an object.
		/// </summary>
	    private Hashtable m_plotControls = new Hashtable();

	    public PlotControlTable( Control.ControlCollection controls )
		{
			RegisterPlotControls( controls );
		}

		private void RegisterPlotControls( Control.ControlCollection Controls )
		{
			// Only user-control types declared in this assembly are candidates; controls from
			// other assemblies are never registered.
			Type [] types = Assembly.GetAssembly( typeof( PlotControlTable ) ).GetTypes();
			ArrayList ctrlTypes = new ArrayList();

			foreach( Type t in types ) 
			{
				// controls which are derived from User Control
				if( IsDerivedFromUserControl( t ) )
					ctrlTypes.Add( t );
			}

			foreach( Control ctrl in Controls )
				RegisterRecursiveControl( ctrl, ctrlTypes );
		}

		private bool IsDerivedFromUserControl( Type t )
		{
			bool result = false;

			if( t.BaseType != null )
			{
				// Walks the base chain to the root, so indirect subclasses of UserControl count
				// too.
				if( t.BaseType != typeof( UserControl ) )
					result = IsDerivedFromUserControl( t.BaseType );
				else
					result = true;
			}

			return result;
		}

		private void RegisterRecursiveControl( Control Ctrl, ArrayList ctrlTypes )
		{
			// test for the specific controls however, subclassed ones will be recorded also
			Type cType = Ctrl.GetType();
			Type bType = cType.BaseType;

			// Controls are keyed by Name; unnamed ones are never registered, and a duplicate name
			// makes Hashtable.Add throw.
			if( Ctrl.Name.Length > 0 )
			{
				// critical controls must have a Name
				if( ctrlTypes.Contains( cType ) || ctrlTypes.Contains( bType ) )
				{
					m_plotControls.Add( Ctrl.Name, Ctrl );
					// A registered control's children are not searched, so plots nested inside a
					// plot are not recorded.
					return;
				}
			}

			if( Ctrl.Controls.Count > 0 )
			{
				// progress recorsively through each control in the list
				foreach( Control childCtrl in Ctrl.Controls )
					RegisterRecursiveControl( childCtrl, ctrlTypes );
			}
		}

		/// <summary>
		/// Returns the control which is currently active.
		/// </summary>
		/// <returns>The first control in the collection which returns "true" for "ActiveSelection" property</returns>
		public Control FindActiveControl()
		{
			// Hashtable order is not defined, so with several selected controls the one returned
			// is arbitrary.
			IDictionaryEnumerator ator = m_plotControls.GetEnumerator();

			while( ator.MoveNext() )
			{
				ISelectable sect = ator.Value as ISelectable;
				if( sect != null )
				{
					if( sect.ActiveSelection == true )
						return ator.Value as Control;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the control which is currently active for the specific interface.
		/// </summary>
		/// <returns>The first control in the collection of the specified interface that is currently the active control</returns>
		/// <remarks>If no type is given or no object in the collection of that type returns null</remarks>
		public Control FindActiveControl( Type interfaceType )
		{
			if( interfaceType != null )
			{
				IDictionaryEnumerator ator = m_plotControls.GetEnumerator();

				while( ator.MoveNext() )
				{
					if( interfaceType.IsInstanceOfType( ator.Value ) )
					{
						ISelectable sect = ator.Value as ISelectable;
						if( sect != null )
						{
							if( sect.ActiveSelection == true )
								return ator.Value as Control;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns a list of all Controls of a specified type.
		/// </summary>
		/// <param name="interfaceType">Interfacetype to filter the Controls in the collection.</param>
		/// <returns>An array of Controls which share a common interface otherwise null</returns>
		public Control[] GetControls( Type interfaceType )
		{
			if( interfaceType != null )
			{
				ArrayList results = new ArrayList();
				IDictionaryEnumerator ator = m_plotControls.GetEnumerator();

				while( ator.MoveNext() )
				{
					if( interfaceType.IsInstanceOfType( ator.Value ) )
						results.Add( ator.Value );
				}

				// Returns null, not an empty array, when nothing matches.
				if( results.Count > 0 )
					return results.ToArray( typeof( Control ) ) as Control[];
			}

			return null;
		}

		/// <summary>
		/// Notifies all controls to call the specified method which requires the supplied arguments.
		/// </summary>
		/// <param name="methodName">Name of the public method to invoke.</param>
		/// <param name="args">Arguments the method requires.</param>
		public void NotifyAll( string methodName, object[] args, bool invalidate )
		{
			if( !string.IsNullOrEmpty( methodName ) && args != null )
			{
				IDictionaryEnumerator ator = m_plotControls.GetEnumerator();

				while( ator.MoveNext() )
				{
					// The method is looked up by public name on each control's own type; controls
					// lacking it are skipped, and overloads make GetMethod throw an ambiguity
					// error.
					MethodInfo meth = ator.Value.GetType().GetMethod( methodName );
					if( meth != null )
					{
						meth.Invoke( ator.Value, args );
						if( invalidate )
							( ator.Value as Control ).Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Notifies all specific controls to call the specified method which requires the supplied arguments.
		/// </summary>
		/// <param name="interfaceType">Controls sharing that interface will be notified.</param>
		/// <param name="methodName">Name of the public method to invoke.</param>
		/// <param name="args">Arguments the method requires.</param>
		public void NotifyByType( Type interfaceType, string methodName, object[] args, bool invalidate )
		{
			if( interfaceType != null && !string.IsNullOrEmpty( methodName ) && args != null )
			{
				Control[] ctrls = GetControls( interfaceType );
				if( ctrls == null )
					return;

				foreach( Control ctrl in ctrls )
				{
					// Looked up on the interface, so the interface's method is called even where a
					// control hides it with another of the same name.
					MethodInfo meth = interfaceType.GetMethod( methodName );
					if( meth != null )
					{
						meth.Invoke( ctrl, args );
						if( invalidate )
							ctrl.Invalidate();
					}
				}
			}
		}
	}
}
