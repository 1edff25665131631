/*
 * Controls the profile save button: it stays off until a field changes, then on click validates
 * phone, LinkedIn URL and city and sends the profile through the user info sender service. Enable
 * subscribes to every field's change event and Disable removes the same subscriptions, so the two
 * should be paired. While a send is in flight an input blocker covers the screen and the button is
 * off; the completion callback lifts the blocker and re-enables the button only when the send
 * failed, so a successful save leaves it off until the next edit.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Beltato.Backend.Connector;
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class UserProfileSaveButtonController : IUserProfileSaveButtonController
    {
        private readonly IButton _button;
        private readonly IInputField _nameInputField;
        private readonly IInputField _loginIDInputField;
        private readonly IBeltatoInputField _mobileNumberInputField;
        private readonly IBeltatoInputField _linkedInProfileInputField;
        private readonly IBeltatoInputField _cityInputField;
        private readonly IInputField _bioInputField;
        private readonly IUserInfoSenderService _infoSenderService;
        private readonly IGameObject _inputBlocker;
        /// <summary>
        /// Collects all six fields so Enable and Disable subscribe and unsubscribe the same set in
        /// one loop.
        /// </summary>
        private readonly IInputField[] _inputFields;
        /// <summary>
        /// Host names whose presence in the text marks it as a LinkedIn address.
        /// </summary>
        private ReadOnlyCollection<string> LINKEDIN_URLS = new List<string>{"linkedin.com", "linked.in"}.AsReadOnly();
        /// <summary>
        /// Splits a URL on forward slashes to count its path segments.
        /// </summary>
        private const string URL_ELEMENTS_PATTERN = @"\/";

        public UserProfileSaveButtonController(IButton p_button,
                                               IUserInfoSenderService p_infoSenderService,
                                               IGameObject p_inputBlocker,
                                               IInputField p_nameInputField,
                                               IInputField p_loginIDInputField,
                                               IBeltatoInputField  p_mobileNumberInputField,
                                               IBeltatoInputField  p_linkedInProfileInputField,
                                               IBeltatoInputField  p_cityInputField,
                                               IInputField p_bioInputField
                                               )
        {
            _button = p_button;
            _infoSenderService = p_infoSenderService;
            _inputBlocker = p_inputBlocker;
            _nameInputField = p_nameInputField;
            _loginIDInputField = p_loginIDInputField;
            _mobileNumberInputField = p_mobileNumberInputField;
            _linkedInProfileInputField = p_linkedInProfileInputField;
            _cityInputField = p_cityInputField;
            _bioInputField = p_bioInputField;

            // The name field is watched for edits here, but its text is not among the values
            // passed to the sender.
            _inputFields = new IInputField[]
            {
                _nameInputField,
                _loginIDInputField,
                _mobileNumberInputField,
                _linkedInProfileInputField,
                _cityInputField,
                _bioInputField
            };
        }

        public void Enable()
        {
            _button.onClick.AddListener(HandleButtonClick);

            for (int i = 0; i < _inputFields.Length; i++)
            {
                _inputFields[i].onValueChanged += HandleInputFieldChange;
            }

            // Starts off, so the screen opens with nothing to save until the user edits a field.
            _button.interactable = false;
        }

        public void Disable()
        {
            for (int i = 0; i < _inputFields.Length; i++)
            {
               _inputFields[i].onValueChanged -= HandleInputFieldChange;
            }
            _button.onClick.RemoveAllListeners();
        }
        
        private void HandleButtonClick()
        {
            if (ValidateFields())
            {
                _button.interactable = false;
                _inputBlocker.SetActive(true);
                _infoSenderService.FillUserRegistrationBio(_loginIDInputField.text,
                                                           _bioInputField.text,
                                                           _mobileNumberInputField.text,
                                                           _cityInputField.text,
                                                           _linkedInProfileInputField.text,
                                                           (p_source, p_eventArgs) =>
                                                          {
                                                              _inputBlocker.SetActive(false);

                                                              if (!p_eventArgs.IsSuccess)
                                                              {
                                                                  _button.interactable = true;
                                                              }
                                                          });
            }
        }

        /// <summary>
        /// Checks all three fields without stopping at the first failure, so every invalid field
        /// shows its message in one pass, and a valid field is reset so an old message disappears.
        /// </summary>
        private bool ValidateFields()
        {
            var passed = true;
            if (!IsPhoneValid(_mobileNumberInputField.text))
            {
                _mobileNumberInputField.SetInvalid("Mobile Number is not valid");
                passed = false;
            }
            else
            {
                _mobileNumberInputField.SetEnabled();
            }

            if (!IsURLValid(_linkedInProfileInputField.text))
            {
                _linkedInProfileInputField.SetInvalid("Must be a valid LinkedIn URL");
                passed = false;
            }
            else
            {
                _linkedInProfileInputField.SetEnabled();
            }

            if (!IsCityNameValid(_cityInputField.text))
            {
                _cityInputField.SetInvalid("Must contain valid characters");
                passed = false;
            }
            else
            {
                _cityInputField.SetEnabled();
            }
            return passed;
        }

        /// <summary>
        /// Any edit to any field, even one that restores the old value, makes saving possible
        /// again.
        /// </summary>
        private void HandleInputFieldChange(string p_text)
        {
            _button.interactable = true;
        }

        /// <summary>
        /// Empty means no phone and passes. Match searches anywhere in the text, so "(555)
        /// 123-4567" or "555.123.4567" pass through a three, three, four digit group with optional
        /// brackets and separators.
        /// </summary>
        private bool IsPhoneValid(string p_phoneNumber)
        {
            return string.IsNullOrEmpty(p_phoneNumber) || Regex.Match(p_phoneNumber,
                                                                      @"\(?\d{3}\)?[. -]? *\d{3}[. -]? *[. -]?\d{4}").Success;
        }

        /// <summary>
        /// Anchored at both ends, so the whole name must be letters, whitespace or hyphens: "New
        /// York" passes, "St. Louis" fails on the period.
        /// </summary>
        private bool IsCityNameValid(string p_city)
        {
            return string.IsNullOrEmpty(p_city) || Regex.Match(p_city, @"^[a-zA-Z\s-]+$").Success;
        }

        private bool IsURLValid(string p_url)
        {
            if (!string.IsNullOrEmpty(p_url))
            {
                var result = false;
                var urlElements = Regex.Split(p_url, URL_ELEMENTS_PATTERN);
                for (var i = 0; i < LINKEDIN_URLS.Count; i++)
                {
                    if (p_url.Contains(LINKEDIN_URLS[i]) && urlElements.Length >= 3)
                    {
                        result = System.Uri.TryCreate(p_url, System.UriKind.Absolute, out System.Uri p_uri);
                        // Stops at the first host found, since one match decides the result.
                        break;
                    }
                }
                return result;
            }
            return true;
        }
    }
}
