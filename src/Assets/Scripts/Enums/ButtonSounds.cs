/// <summary>
/// Identifiers for button, popup and menu sound cues, grouped in blocks of ten, with none as the
/// zero default. Every value is explicit, so inserting a member between blocks leaves the numbers
/// of existing members unchanged.
/// </summary>
public enum ButtonSounds {

  none,

  normalButton = 10,
  normalButtonGreen = 11,
  normalButtonYellow = 12,
  xButton = 13,
  toggleButton = 14,

  cancelButton = 20,

  infoButton = 30,

  popupNormal = 40,
  popupSubtle = 45,
  popupPrize = 50,

  selectButton = 60,
  tutorialTip = 70,

  intro = 90,
  prebattleTipOpen = 100,
  prebattleTipClose = 110,

  holoSound = 120,
  mainMenuButton1 = 130,
  mainMenuButton2 = 140,

  inactiveSound = 150,
}
