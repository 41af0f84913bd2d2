/*
 * Shows one news entry: its title, its short description with hex colour tags turned into
 * rich-text tags, and an image queued for download. While a download is pending, every part is
 * hidden; when the image arrives the parts fade in one after another. IsDownloading and
 * IsAnimating let callers wait for these steps.
 */
using UnityEngine;

public class WelcomeScreenNewItemView : MonoBehaviour 
{

	#region Properties
	[SerializeField]	protected SpriteTextBase   										m_labelTitle;
	[SerializeField]	protected SpriteTextBase   										m_labelDescription;
	[SerializeField]	protected SimpleSprite											m_imgDownload;

	protected WelcomeScreenNewInfo													m_pData;
	/// <summary>
	/// Whether to fade in once the download finishes. It is set whenever a download is queued, and
	/// AnimateHide clears it.
	/// </summary>
	protected bool																	m_bAnimate;
	protected bool																	m_bIsAnimating;
	protected bool																	m_bIsDownloading;
	#endregion


	#region public

	public void SetData(WelcomeScreenNewInfo pData, bool bAnimate = false)
	{
		if(pData != null)
		{
			m_bAnimate = bAnimate;
			SetTitle(pData.GetTitle());
			SetDescription(DorvenexUtility.ConvertHexColorTagsToRichTextTags(pData.GetDescriptionShort()));


			if(m_imgDownload != null)
			{
				// The image is requested in RGB24 format. OnImageDownloaded runs when the load
				// finishes.
				UtilityWWW.ADD_RESULT res = UtilityWWW.AddToList (new ImageToDownload (m_imgDownload.gameObject, pData.GetImageUrl (), OnImageDownloaded, true) {
					m_eTextureFormat = TextureFormat.RGB24
				});

				// Only a newly queued request hides the parts and marks the item as downloading
				// and animating. For any other result there is nothing to wait for. The parts are
				// shown at once unless the caller asked to animate, and in that case no fade
				// starts here.
				if(res == UtilityWWW.ADD_RESULT.AddedToList || res == UtilityWWW.ADD_RESULT.CreatedNew)
				{
					m_bAnimate = true;
					SetSpritesAlpha(0);
					m_bIsAnimating = true;
					m_bIsDownloading = true;
				}
				else
				{
					m_bIsDownloading = false;
					if(!bAnimate)
						SetSpritesAlpha(1);
				}
			}
			else if(bAnimate)
			{
				AnimateShow(0.1f);
			}
		}

		// The data is stored even when it is null.
		m_pData = pData;
	}

	protected void OnImageDownloaded(IObjectToLoad loadedImage)
	{
		m_bIsDownloading = false;
		// If AnimateHide ran before the image arrived, m_bAnimate is false and the parts stay as
		// they are.
		if(m_bAnimate)
			AnimateShow(0);
	}

	public bool IsDownloading()
	{
		return m_bIsDownloading;
	}


	public void AnimateShow(float fDelay = 0)
	{
		m_bIsAnimating = true;
		IColorable[] spriteList =  GetSprites();
		float fDuration = 0.2f;
		int iCurrentSprite = 0;
		for (int iSprite=0; iSprite < spriteList.Length; iSprite++)
		{
			if(spriteList[iSprite] != null)
			{
				spriteList[iSprite].SetColorAlpha(0);
				// Only present sprites count toward the stagger. With all three present and no
				// delay, the image starts at 0 s, the title at 0.1 s and the description at 0.2 s,
				// each fading for 0.2 s.
				float fRepDelay = fDelay + iCurrentSprite*0.1f;
				VelsaniaFade.DoAlpha(spriteList[iSprite], global::EZAnimation.ANIM_MODE.To,  
				                1 , new EZAnimation.Interpolator(EZAnimation.linear), 
				                fDuration, fRepDelay, null, OnEndAnim);

				iCurrentSprite++;
			}

		}
	}
	
	public void AnimateHide()
	{	
		m_bIsAnimating = true;
		IColorable[] spriteList =  GetSprites();
		float fDuration = 0.4f;
		// Every part fades to transparent over 0.4 s, and no fade-in follows a later download.
		VelsaniaFade.DoAlpha(spriteList, global::EZAnimation.ANIM_MODE.To,  0 ,new EZAnimation.Interpolator(EZAnimation.linear), fDuration, 0, null, OnEndAnim);
		m_bAnimate = false;
	}

	protected IColorable[] GetSprites()
	{
		return new IColorable[] {m_imgDownload, m_labelTitle, m_labelDescription};
	}

	protected void SetSpritesAlpha(float fAlpha)
	{
		IColorable[] spriteList =  GetSprites();
		for (int iSprite=0; iSprite < spriteList.Length; iSprite++)
		{
			if(spriteList[iSprite] != null)
				spriteList[iSprite].SetColorAlpha(fAlpha);
		}
	}

	protected void OnEndAnim(EZAnimation anim)
	{
		// Every fade reports here, so the flag turns false when the first of them ends.
		m_bIsAnimating = false;
	}

	public bool IsAnimating()
	{
		return m_bIsAnimating;
	}

	protected void SetTitle(string sText)
	{
		if(m_labelTitle!=null)
		{
			// An empty text hides its label instead of showing a blank one.
			if(string.IsNullOrEmpty(sText))
			{
				m_labelTitle.gameObject.SetActive(false);
			}
			else
			{
				m_labelTitle.gameObject.SetActive(true);
				m_labelTitle.Text = sText;
			}
		}
	}

	protected void SetDescription(string sText)
	{
		if(m_labelDescription!=null)
		{
			if(string.IsNullOrEmpty(sText))
			{
				m_labelDescription.gameObject.SetActive(false);
			}
			else
			{
				m_labelDescription.gameObject.SetActive(true);
				m_labelDescription.Text = sText;
			}
		}
	}

    #endregion
}
