using System.Collections.Generic;
using FaceTrackerExample;
using UnityEngine;

namespace Assets.OBVOVAN.Scripts.Audio
{
    /// <summary>
    /// Глобальный звук игры
    /// </summary>
    public class FFLGlobalAudio : MonoBehaviour
    {
        /// <summary>
        /// Объект FFLGlobalAudio
        /// </summary>
        public static FFLGlobalAudio inst;

        /// <summary>
        /// Звуки ударов
        /// </summary>
        public List<AudioClip> listPunch;

        /// <summary>
        /// Источник
        /// </summary>
        public AudioSource audioSource;

        //------ MENU
        public bool test;

        /// <summary>
        /// Фоновый звук меню 
        /// </summary>
        public AudioClip menuLoop;
        /// <summary>
        /// Фоновый звук боя
        /// </summary>
        public AudioClip fightLoop;
        /// <summary>
        /// Звук Fight!
        /// </summary>
        public AudioClip fightOne;
        /// <summary>
        /// Звук Round 1
        /// </summary>
        public AudioClip Round1;
        /// <summary>
        /// Звук Round 2
        /// </summary>
        public AudioClip Round2;
        /// <summary>
        /// Звук Round 3
        /// </summary>
        public AudioClip Round3;
        /// <summary>
        /// Звук Round конец
        /// </summary>
        public AudioClip EndRound;
        /// <summary>
        /// Финальный звук раунда
        /// </summary>
        public AudioClip FinalRound;
        /// <summary>
        /// Звук выиграша
        /// </summary>
        public AudioClip winClip;
        /// <summary>
        /// Звук проигрыша
        /// </summary>
        public AudioClip looseClip;


        /// <summary>
        /// Запуск объекта
        /// </summary>
        public void Awake()
        {
            // A copy brought in by a later scene load is destroyed, and the return keeps it from
            // taking over inst.
            if (inst != null && inst != this)
            {
                Destroy(gameObject);
                return;
            }

            inst = this;
            // Kept across scene loads so the music is not cut by scene changes.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Старт объекта
        /// </summary>
        void Start()
        {
            audioSource = GetComponent<AudioSource>();
        }

        /// <summary>
        /// Воспроизведение звука меню
        /// </summary>
        public void PlayMenu()
        {
            // The source may be needed before Start has run, so it is fetched here.
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }

            // Returning to the menu does not restart the menu loop from the start if it is already
            // playing.
            if (audioSource.isPlaying && audioSource.clip == menuLoop)
            {
                return;
            }
            audioSource.clip = menuLoop;
            audioSource.loop = true;
            audioSource.Play();
        }

        /// <summary>
        /// Воспроизведения звука боя
        /// </summary>
        public void PlayFight()
        {
            audioSource.clip = fightLoop;
            audioSource.loop = true;
            audioSource.Play();
        }

        /// <summary>
        /// Остановка
        /// </summary>
        public void StopPlay()
        {
            audioSource.Stop();
        }

        /// <summary>
        /// Окончание боя
        /// </summary>
        public void PlayWin()
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
            // One-shots go through the shared source, so they are scaled by its volume and go
            // silent while Update has it muted.
            audioSource.PlayOneShot(winClip, 50f);
        }

        /// <summary>
        /// Воспроизведение звука Fight! 
        /// </summary>
        public void PlayFightOne()
        {

            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
            audioSource.PlayOneShot(fightOne,50f);
        }


        /// <summary>
        /// Воспроизведение звука конца матча 
        /// </summary>
        public void PlayLoose()
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
            audioSource.PlayOneShot(looseClip,50f);
        }

        /// <summary>
        /// Воспроизведение звүка удара 
        /// </summary>
        public void PlayPunch()
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
            // The integer Random.Range excludes the upper bound, so the index runs 0..Count-1. An
            // empty list gives 0 and the indexer throws.
            audioSource.PlayOneShot(listPunch[Random.Range(0, listPunch.Count)], 50f);
        }

        /// <summary>
        /// Воспроизведение звука раунда
        /// </summary>
        /// <param name="round">раунс</param>
        public void PlayRoundSound(int round)
        {
            // Round numbers other than 1 to 3 play nothing.
            switch (round)
            {
                case 1: PlayRoundSound(Round1); break;
                case 2: PlayRoundSound(Round2); break;
                case 3: PlayRoundSound(Round3); break;
            }
        }

        /// <summary>
        /// Воспроизведение звука
        /// </summary>
        /// <param name="roundSound">звук раунда</param>
        private void PlayRoundSound(AudioClip roundSound)
        {
            audioSource.PlayOneShot(roundSound, 50f);
        }

        /// <summary>
        /// Воспроизведение звука FIGHT 
        /// </summary>
        public void PlayFightSound()
        {
            audioSource.PlayOneShot(fightOne, 50f);
        }

        /// <summary>
        /// Обновлении объекта
        /// </summary>
        public void Update()
        {
            // Unity's bool check on objects is false for destroyed ones too, so chat ducking is
            // skipped until both the chat instance and its source exist.
            if (FFLAudioChatDLL.Instance && FFLAudioChatDLL.Instance.audioSource)
            {
                if (FFLAudioChatDLL.Instance.audioSource.isPlaying || PushToTalk.isPlayerSay)
                {
                    // Mute only when the volume still equals the set volume (within 0.0001), so
                    // the music is zeroed once per chat and other volume values are left alone.
                    if (System.Math.Abs(audioSource.volume - GlobalParams.volumeSound) < 0.0001f)
                    { audioSource.volume = 0f; }
                    
                }
                else if (System.Math.Abs(audioSource.volume) < 0.001f)
                {
                    // Restore only from near zero (under 0.001), once voice chat has stopped and
                    // the player is not talking. The current set volume is used, so a change made
                    // while muted still applies.
                    audioSource.volume = GlobalParams.volumeSound;
                }

            }
        }

    }
}
