using System;
using System.Collections.Generic;

[Serializable()]
public class SpriteTextTag
{
	public bool m_Enabled = false;		/// Should it process the tags?
	public readonly List<int> m_lTagIndices = new List<int>();	// Valid tags. The values are the index in the string
	public readonly List<int> m_lTagInserts = new List<int>();	// Inserts to put the text colors in. Holds what tag index they should be placed at.
	
	protected string[] m_vTags;						// Valid tags
	protected int m_iTagIndex = 0;				// Which tag index we're on
	protected bool? m_bIsValid = null;					// Is this valid?
	
	public SpriteTextTag( params string[] vTags )
	{
		m_vTags = vTags;
	}
	
	public void Clear()
	{
		m_lTagIndices.Clear();
		m_lTagInserts.Clear();
		m_iTagIndex = 0;
		m_bIsValid = null;
	}
	
	public void SearchTags( ref string str )
	{
		// Search for the indices and add to our list
		int iIndex = 0;
		int iTagIndex = 0;
		string strLower = str.ToLower();
		do
		{
			iIndex = strLower.IndexOf( m_vTags[iTagIndex], iIndex );
			
			if ( iIndex != -1 )
			{
				// Alternates between the first two tags, so the list holds open, close, open and
				// so on.
				iTagIndex = ( iTagIndex + 1 ) % Math.Min( m_vTags.Length, 2 );
				m_lTagIndices.Add( iIndex );
				iIndex++;
			}
		} while ( iIndex != -1 );
		
		if ( m_vTags.Length == 2 && m_lTagIndices.Count % 2 == 1 )
		{
			// An odd count means the last open tag is unclosed, so it is closed at the end of the
			// string, where the appended close tag starts.
			m_lTagIndices.Add( strLower.Length );
			str += m_vTags[1];		// Some reason this has to be added
        }
		
		// The -1 sentinel never equals a character index, so IsCurrentTag stops matching after the
		// last tag.
		m_lTagIndices.Add( -1 );		// We always want to have a -1 at the end
	}
	
	public bool IsCurrentTag( int i )
	{
		if ( m_Enabled && i == m_lTagIndices[m_iTagIndex] )
		{
			return true;
		}
		
		return false;
	}
	
	public void AddInsertPoint( int iTagIndex, ref int strOffset )
	{
		// If the last insert is at the same index, remove it; otherwise add a new one
		int iInsertsCount = m_lTagInserts.Count;
		// An insert at the same index as the last one cancels it rather than stacking.
		if ( iInsertsCount > 0 && m_lTagInserts[iInsertsCount - 1] == iTagIndex )
		{
			m_lTagInserts.RemoveAt( iInsertsCount - 1 );
		}
		else
		{
			m_lTagInserts.Add( iTagIndex );
		}
		
		// Skips the rest of the tag, e.g. a 7-character tag adds 6.
		strOffset += m_vTags[m_iTagIndex % 2].Length - 1;
		
		// Move on to the next tag
		m_iTagIndex++;
		
		// Clear cache
		m_bIsValid = null;
	}
	
	public void CheckAddAddNewLine( int iNewLineIndex, bool bReachedMaxHeight )
	{
		if ( !m_Enabled )
		{
			return;
		}
		
		if ( m_lTagInserts.Count <= 0 )
		{
			return;
		}
		
		// If it's the close tag and it's not at the end, add another
		if ( m_iTagIndex % m_vTags.Length == 1 && m_lTagInserts[m_lTagInserts.Count - 1] < iNewLineIndex - 1 )
		{
			m_lTagInserts.Add( iNewLineIndex );
			if ( !bReachedMaxHeight )
			{
				m_lTagInserts.Add( iNewLineIndex + 1 );
			}
			
			// Clear cache
			m_bIsValid = null;
		}
		// If it's the open tag and it's at the end, add a new one
		else if ( m_iTagIndex % m_vTags.Length == 0 && iNewLineIndex < m_lTagInserts[m_lTagInserts.Count - 1] )
		{
			m_lTagInserts.Insert( m_lTagInserts.Count - 1, iNewLineIndex );
			m_lTagInserts.Insert( m_lTagInserts.Count - 1, iNewLineIndex + 1 );
			
			// Clear cache
			m_bIsValid = null;
		}
	}
	
	public bool IsValidInserPoint()
	{
		if ( !m_Enabled )
		{
			return false;
		}
		
		// If we've cached it, return it
		if ( m_bIsValid == null )
		{
			// Looks a little messy, but we need to make sure it has an even number of tags and positive
			if ( m_lTagInserts.Count >= m_vTags.Length && m_lTagInserts.Count % m_vTags.Length == 0 )
			{
				m_bIsValid = true;
			}
			else
			{
				m_bIsValid = false;
			}
		}
		
		return (bool)m_bIsValid;
	}
}
