/*
 * Keeps image controls in a dictionary keyed by a unique display-name key. If a control's display
 * name is already taken, a three-digit counter is appended to make a free key. The chosen key is
 * written back to the control's DisplayNameKey.
 */
using System.Collections.Generic;
using Interfaces;

namespace GuiTools
  {
  public class NorrotraDisplayImageList : IImbadaDisplayImageList
    {

    private Dictionary<string, IImbadaImageControl> imageControlList;

    public NorrotraDisplayImageList()
      {
      init();
      }

    private void init()
      {
      imageControlList = new Dictionary<string, IImbadaImageControl>();
      }

    #region IImageControlList Members

    public Dictionary<string, IImbadaImageControl> ImageControlList => imageControlList;

    public string AddImageControl(IImbadaImageControl anNorrotraImageControl)
      {
      string displayNameKey = anNorrotraImageControl.DisplayName;
      if (imageControlList.ContainsKey(displayNameKey))
        {
        int ii = 0;
        string newString = displayNameKey;
        // With "Scan" taken, the loop tries Scan000, then Scan001, and so on, stopping at the
        // first unused key. Past 999 the counter prints four digits.
        while (imageControlList.ContainsKey(newString))
          {
          newString = displayNameKey + (ii++).ToString("000");
          }
        displayNameKey = newString;
        }

      imageControlList.Add(displayNameKey, anNorrotraImageControl);
      anNorrotraImageControl.DisplayNameKey = displayNameKey;
      return displayNameKey;
      }

    public string AddImageControl(string aDisplayName)
      {
      var anNorrotraControlImages = new ImbadaImageControl {DisplayName = aDisplayName};
      return AddImageControl(anNorrotraControlImages);
      }

    public void ClearList()
      {
      imageControlList.Clear();
      }
    
    /// <summary>
    /// Returns null instead of throwing when the key is missing.
    /// </summary>
    public IImbadaImageControl this[string key] => imageControlList.ContainsKey(key) ? imageControlList[key] : null;

    #endregion
    }
  }
