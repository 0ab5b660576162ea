/*
 * Wraps an IAnalysis object for COM callers: each getter forwards to the wrapped analysis and
 * wraps the result in this namespace's classes, so spectrum collections, source declarations and
 * trace declarations never reach callers as inner objects. Refresh, Close, SampleInfo and Dispose
 * pass straight through.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true),Guid("02131336-6B40-4bdc-BEC1-826272BC32EB")]
	public class Analysis: IAnalysis, IDisposable
	{
		#region private members
		/// <summary>
		/// Inner analysis that every member delegates to; set once by the constructor and never
		/// replaced.
		/// </summary>
		private IAnalysis m_Analysis;
		#endregion

		#region public methods
		public Analysis(IAnalysis analysis)
		{
			m_Analysis = analysis;
		}

		#region IAnalysis Members

		public ISpectrumCollection GetSpectrumCollection(int spectrumCollectionId)
		{
			return new SpectrumCollection(m_Analysis.GetSpectrumCollection(spectrumCollectionId));
		}

		public ISpectrumSourceDeclaration[] GetSpectrumSourceDeclarations()
		{
			return Array.ConvertAll<ISpectrumSourceDeclaration, ISpectrumSourceDeclaration>( 
			    m_Analysis.GetSpectrumSourceDeclarations(), 
			    delegate(ISpectrumSourceDeclaration declIn)
			    {
					return new SpectrumSourceDeclaration(declIn);
			    });
		}

		public ITraceDataCollection GetTraceDataCollection(int traceId)
		{
			return new TraceDataCollection(m_Analysis.GetTraceDataCollection(traceId));
		}

		public ITraceDeclaration[] GetTraceDeclarations()
		{
			// Picks a wrapper by testing the most specific interface first, so an object
			// implementing both ITraceDeclarationPumpSolvent and ITraceDeclarationPump keeps its
			// Solvent value; an object matching none of the three falls back to the plain
			// TraceDeclaration.
			return Array.ConvertAll<ITraceDeclaration, ITraceDeclaration>(
			    m_Analysis.GetTraceDeclarations(),
			    delegate(ITraceDeclaration declIn)
			    {
			        if (declIn is ITraceDeclarationPumpSolvent) 
			            return new TraceDeclarationPumpSolvent(declIn as ITraceDeclarationPumpSolvent);
                    if (declIn is ITraceDeclarationPump)
                        return new TraceDeclarationPump(declIn as ITraceDeclarationPump);
			        if (declIn is ITraceDeclarationColumn)
			            return new TraceDeclarationColumn(declIn as ITraceDeclarationColumn);
                	return new TraceDeclaration(declIn);
			    });
		}

		public void Refresh()
		{
			m_Analysis.Refresh();
		}
		#endregion

		#endregion

		#region public properties

		public byte[] SampleInfo
		{
			get { return m_Analysis.SampleInfo; }
		}

		public void Close()
		{
			m_Analysis.Close();
		}

		#endregion

		#region Disposable Pattern
		public void Dispose()
		{
			((IDisposable)m_Analysis).Dispose();
		}
		#endregion
	}
}
