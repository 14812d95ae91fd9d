/*
 * Sets per-renderer shader values through one MaterialPropertyBlock, so objects sharing a material
 * can each get their own settings. Start builds the block once and calls SetMat for the fixed
 * values chosen by object name or tag; Update then scrolls texture offsets each frame. Every write
 * needs the block that Start creates, so with no block nothing is applied. It also runs in edit
 * mode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode()]
public class MaterialUpdate : MonoBehaviour
    {

        /// <summary>
        /// Scroll accumulator shared by every Update branch, so an object that matches two branches
        /// advances it twice per frame.
        /// </summary>
        private float _time = 0f;
        bool timeUpdating = false;
        public Texture ParticleTexture;
        MaterialPropertyBlock Block;
        

        /// <summary>
        /// The block is built only when a Renderer is present; without one, SetMat returns at once
        /// and Update writes nothing.
        /// </summary>
        void Start()
        {

        
            if(GetComponent<Renderer>() != null)
            {
                if(Block == null)
                {
                    Block = new MaterialPropertyBlock();
           
                    GetComponent<Renderer>().GetPropertyBlock(Block);
                    
                    Block.Clear();
                    
                    SetMat();
                }
            }

    
        }


        public void SetMat()
        {
            if(Block == null)
            {
                return;
            }
            // Clearing first means only the values set in this call reach the renderer.
            Block.Clear();

            // The name and tag tests are independent. For graph, _U is the parent's x scale times
            // 7.5 cut to an integer: scale 2 gives 15, scale 1.1 gives 8.
            if(this.name == "graph")
            {
                Block.SetFloat("_U", (int) (this.transform.parent.localScale.x*7.5f));
            }
            if (this.name == "Hint")
            {
                // Needs a Hint component on the same object.
                Block.SetFloat("_U", GetComponent<Hint>().distance*0.8f);
            }
            if(this.tag=="ParticleEmitter" && ParticleTexture != null){
                Block.SetTexture("_Alpha", ParticleTexture);
            }

            GetComponent<Renderer>().SetPropertyBlock(Block);
        }

        /// <summary>
        /// Turns the X scroll in Update on or off; _time keeps its value while off.
        /// </summary>
        public void SetMovement(bool moving)
        {
            timeUpdating = moving;
        }

        void Update()
        {
            // Moving objects without a particle texture scroll along X by TZMatSpeed per second,
            // plus SlowMoSpeedReduction per second whenever timeScale is not 1.
            if (this.timeUpdating)
            {
                if(ParticleTexture==null)
                {
                    if(Block!=null)
                    {
                        _time += Time.deltaTime * GameParameters.Instance.TZMatSpeed;

                        if(Time.timeScale!= 1)
                        {
                            _time += Time.deltaTime * GameParameters.Instance.SlowMoSpeedReduction;
                        }
                        Block.SetFloat("_ManualXOffset", _time);

                        GetComponent<Renderer>().SetPropertyBlock(Block);
                    }
                }


            }

            if(this.name == "Hint")
            {

                // Hint objects scroll the other way at 1.5 per second, whatever SetMovement set.
                _time -= Time.deltaTime*1.5f;
                if(Block!=null)
                {
                    Block.SetFloat("_ManualXOffset", _time);
                    GetComponent<Renderer>().SetPropertyBlock(Block);
                }
            
            }

            if (this.tag == "Booster")
            {
                if(Block!=null)
                {
                    _time += Time.deltaTime * GameParameters.Instance.TZMatSpeed;
                    
                    
                    // The Y offset is _time times -Force/12.5: Force 25 and _time 3 give -6. Needs
                    // a PrefabParameters component.
                    Block.SetFloat("_ManualYOffset", -(GetComponent<PrefabParameters>().Parameters.Force/12.5f)*_time);

                    GetComponent<Renderer>().SetPropertyBlock(Block);
                }
            }
        
        }
    }
